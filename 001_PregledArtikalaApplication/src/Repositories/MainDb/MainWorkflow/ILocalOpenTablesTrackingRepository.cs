using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Repositories.MainDb.MainWorkflow
{
    /// <summary>
    /// Items are locked first and confirmed only after printing succeeds. ConfirmPrintSuccess takes
    /// only ids, so items are matched by stavka id alone.
    /// </summary>
    public interface ILocalOpenTablesTrackingRepository
    {
        /// <summary>
        /// "Zaključava" stavke tako što setuje inicijalnu štampu
        /// i vezuje ih za generisani RacunId
        /// </summary>
        Task LockItemsForPrinting(IEnumerable<POSSystemOpenTableItemsDetail> items, CancellationToken ct);

        /// <summary>
        /// FINALIZACIJA: Tek kad spiker potvrdi 'OK', 
        /// ovde setujemo da je uspešno odštampano (xOdstampano = 1)
        /// </summary>
        Task ConfirmPrintSuccess(IEnumerable<int> stavkaIds, CancellationToken ct);

        /// <summary>
        /// The two id lists differ in type: entries of razdvajanjeRefIds may be null, those of
        /// stavkaIds may not.
        /// </summary>
        Task<bool> HasAnyPrintedItemAsync(
            IEnumerable<int> stavkaIds,
            IEnumerable<int?> razdvajanjeRefIds,
            CancellationToken ct
        );
    }
}
