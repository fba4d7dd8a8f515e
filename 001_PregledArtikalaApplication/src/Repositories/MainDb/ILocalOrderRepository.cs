/*
 * Contract for the main database's order copy: it reports the highest racun id stored and
 * bulk-inserts POS system orders.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.MainDb
{
    public interface ILocalOrderRepository
    {
        Task<int> GetMaxRacunIdAsync(CancellationToken ct = default);

        Task BulkInsertOrdersAsync(IEnumerable<POSSystemOrder> orders, CancellationToken ct = default);
    }
}
