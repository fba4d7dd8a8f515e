/*
 * Contract for checking whether an order, by racunId, can be printed, and for printing it while
 * changing its status.
 */
namespace PregledArtikala.Application.Repositories.MainDb.MainWorkflow
{
    public interface ILocalOrdersTrackingRepository
    {
        Task<bool> CanOrderBePrinted(int racunId, CancellationToken ct);

        Task PrintOrderAndChangeStatus(int racunId, CancellationToken ct);
    }
}
