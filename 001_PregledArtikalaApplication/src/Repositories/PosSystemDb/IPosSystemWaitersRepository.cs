/*
 * Contract for reading waiters from the POS system database, given the last waiter id the caller
 * already holds.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.PosSystemDb
{
    public interface IPosSystemWaitersRepository
    {
        Task<IEnumerable<POSSystemWaiters>> GetPOSSystemWaitersAsync(int lastWaiterId, CancellationToken ct);
    }
}
