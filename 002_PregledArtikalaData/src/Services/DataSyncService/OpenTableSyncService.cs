/*
 * Polls the POS system every five seconds for the open tables visible to the current session user,
 * and hands each snapshot to TablesRefreshed subscribers. Start launches a background loop, and
 * RefreshTablesAsync can also be called directly. A one-slot semaphore skips any refresh that
 * overlaps a running one.
 */
using PregledArtikala.Application.Interfaces.DataSyncService;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Services.DataSyncService
{
    public class OpenTableSyncService : IOpenTableSyncService, IDisposable
    {
        private readonly IPosSystemOpenTablesRepository _posSystemRepo;
        private readonly ILocalOpenTablesTrackingRepository _localTrackingRepo;
        private readonly IUserSessionService _sessionService;
        /// <summary>
        /// Non-null while the loop runs, and Start returns early while it is set. Stop cancels,
        /// disposes and clears it.
        /// </summary>
        private CancellationTokenSource? _cts;
        private readonly SemaphoreSlim _syncLock = new(1, 1);

        public event Action<IEnumerable<POSSystemOpenTables>>? TablesRefreshed;

        public OpenTableSyncService(
            IPosSystemOpenTablesRepository posSystemRepo,
            ILocalOpenTablesTrackingRepository localTrackingRepo,
            IUserSessionService sessionService)
        {
            _posSystemRepo = posSystemRepo;
            _localTrackingRepo = localTrackingRepo;
            _sessionService = sessionService;
        }

        public void Start()
        {
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            // The loop gets this start's token, not whatever the field holds when it runs.
            var token = _cts.Token;
            _ = Task.Run(() => RunLoopAsync(token));
        }

        private async Task RunLoopAsync(CancellationToken ct)
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
            // A cancelled token makes the wait throw OperationCanceledException, which leaves the
            // loop and faults the discarded task that Task.Run started.
            while (await timer.WaitForNextTickAsync(ct))
            {
                await RefreshTablesAsync(ct);
            }
        }

        public async Task RefreshTablesAsync(CancellationToken ct)
        {
            // A zero timeout skips this refresh when one is already running. A wait that throws on
            // a cancelled token does so before the try, so the finally never releases a slot that
            // was not taken.
            if (!await _syncLock.WaitAsync(0, ct)) return;

            try
            {
                // With no logged-in user the ID falls back to 0. The ID and the admin flag are
                // both passed to the repository query.
                var userId = _sessionService.CurrentUser?.UserID ?? 0;
                bool isAdmin = _sessionService.IsAdmin;

                //Get Snapshot ONLY from POSSystem5DB
                var newTables = (await _posSystemRepo.GetOpenTablesAsync(userId, isAdmin, ct)).ToList();
                // Raised on whatever thread the refresh continues on; from the loop that is a
                // thread-pool thread. Any failure, cancellation included, is caught below, so
                // subscribers simply get no snapshot for that tick.
                TablesRefreshed?.Invoke(newTables);
            }
            catch (Exception)
            {
                // Fail silently to not crash the background thread.
            }
            finally
            {
                _syncLock.Release();
            }
        }

        public void Stop()
        {
            // Cancelling ends the loop's timer wait. Clearing _cts lets Start run again.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }

        public void Dispose()
        {
            Stop();
            _syncLock.Dispose();
        }
    }
}
