/*
 * Contract listing open POS tables for a waiter id, with an admin flag passed alongside.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.PosSystemDb
{
    public interface IPosSystemOpenTablesRepository
    {
        Task<IEnumerable<POSSystemOpenTables>> GetOpenTablesAsync(int waiterId, bool isAdmin, CancellationToken ct);
    }
}
