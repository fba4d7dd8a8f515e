/*
 * Two sync contracts: IDataSyncService runs one sync on demand or starts and stops a background
 * sync, reporting through a string DataUpdated event. IOpenTableSyncService is a disposable
 * start/stop refresher that publishes open POS tables through TablesRefreshed.
 */
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.Interfaces.DataSyncService
{
    public interface IDataSyncService
    {
        // Osnovna sinhronizacija koja prima CancellationToken
        Task PerformSyncAsync(CancellationToken ct = default, bool swallowException = true);

        // Metode za kontrolu servisa
        void StartBackgroundSync();
        void StopBackgroundSync();

        event Action<string> DataUpdated;
    }

    public interface IOpenTableSyncService : IDisposable
    {
        event Action<IEnumerable<POSSystemOpenTables>> TablesRefreshed;

        void Start();
        Task RefreshTablesAsync(CancellationToken ct);
        void Stop();
    }
}
