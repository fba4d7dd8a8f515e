/*
 * Contract for the main database's waiter copy: it reports the highest user id stored and
 * bulk-inserts POS system waiters.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.MainDb
{
    public interface ILocalWaitersRepository
    {
        Task<int> GetMaxUserIdAsync(CancellationToken ct = default);

        Task BulkInsertWaitersAsync(IEnumerable<POSSystemWaiters> waiters, CancellationToken ct = default);
    }
}
