/*
 * Contract for reading the item details of one open table from the POS system database, by table
 * id.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.PosSystemDb
{
    public interface IPosSystemOpenTablesDetailsRepository
    {
        Task<IEnumerable<POSSystemOpenTableItemsDetail>> GetOpenTableItemsDetails(int tableId, CancellationToken ct);
    }
}
