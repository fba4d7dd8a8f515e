/*
 * Contract for reading order line items from the POS system database, given the last order detail
 * id the caller already holds.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.PosSystemDb
{
    public interface IPOSSystemOrderDetailsRepository
    {
        Task<IEnumerable<POSSystemOrderDetails>> GetPOSSystemOrderDetailsAsync(int lastOrderDetail, CancellationToken ct);
    }
}
