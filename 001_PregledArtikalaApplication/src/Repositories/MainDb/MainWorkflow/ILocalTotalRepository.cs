/*
 * Contract returning totals for printed tables, filtered by the waiter name that is passed in.
 */
using PregledArtikala.Entity.DTO;

namespace PregledArtikala.Application.Repositories.MainDb.MainWorkflow
{
    public interface ILocalTotalRepository
    {
        Task<IEnumerable<PrintedTableTotalDto>> GetPrintedTableTotalsAsync(string waiterName, CancellationToken ct);
    }
}
