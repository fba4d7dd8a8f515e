/*
 * Read-side contract for the main database: the line items of one order by racunId, and the
 * summaries of orders.
 */
using PregledArtikala.Entity.DTO;
using PregledArtikala.Entity.Models.Local;

namespace PregledArtikala.Application.Repositories.MainDb.MainWorkflow
{
    public interface ILocalQueriesRepository
    {
        Task<List<LocalDbOrderDetails>> GetOrderDetailsByIdAsync(int racunId, CancellationToken ct);

        Task<IEnumerable<OrderSummaryDTO>> GetOrderSummariesAsync(CancellationToken ct);
    }
}
