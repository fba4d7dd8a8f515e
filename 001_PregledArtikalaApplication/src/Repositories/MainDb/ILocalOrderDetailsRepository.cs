/*
 * Contract for the main database's order line copy: it reports the highest stavka id stored and
 * bulk-inserts POS system order details.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.MainDb
{
    public interface ILocalOrderDetailsRepository
    {
        Task<int> GetMaxStavkaIdAsync(CancellationToken ct = default);

        Task BulkInsertOrdersDetailsAsync(IEnumerable<POSSystemOrderDetails> orderDetails, CancellationToken ct = default);
    }
}
