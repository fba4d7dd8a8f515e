/*
 * Copies new rows from the POS system database into the local database in rounds, for articles,
 * waiters, orders and order details in that order. Each step reads its highest local ID, fetches
 * POS rows above that ID, bulk-inserts them and reports a count through DataUpdated. A background
 * loop runs a round every 20 seconds, and PerformSyncAsync can also be called directly. A one-slot
 * semaphore skips any round that overlaps a running one. When a round ends without an exception, a
 * SyncCompletedMessage goes out through the weak-reference messenger on the synchronization
 * context captured at start.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.DataSyncService;
using PregledArtikala.Application.Messages;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Services.DataSyncService
{
    public class DataSyncService : IDataSyncService, IDisposable
    {
        private readonly ILogger<DataSyncService> _logger;
        private readonly ILocalArticlesRepository _localArticlesRepo;
        private readonly ILocalOrderRepository _localOrderRepo;
        private readonly ILocalOrderDetailsRepository _localOrderDetailsRepo;
        private readonly ILocalWaitersRepository _localWaitersRepo;


        private readonly IPosSystemArticlesRepository _posSystemArticlesRepo;
        private readonly IPOSSystemOrderRepository _posSystemOrderRepo;
        private readonly IPOSSystemOrderDetailsRepository _posSystemOrderDetailsRepo;
        private readonly IPosSystemWaitersRepository _posSystemWaitersRepo;

        /// <summary>
        /// Non-null while a background loop exists. StartBackgroundSync checks it to refuse a
        /// second start, and StopBackgroundSync cancels, disposes and clears it.
        /// </summary>
        private CancellationTokenSource? _cts;

        /// <summary>
        /// One slot that is tried with a zero timeout, so an overlapping round is dropped rather
        /// than queued.
        /// </summary>
        private readonly SemaphoreSlim _syncLock = new(1, 1);
        /// <summary>
        /// Makes the check-and-create in StartBackgroundSync atomic, so two concurrent callers
        /// cannot both see _cts as null and start two loops.
        /// </summary>
        private readonly Lock _startLock = new();
        /// <summary>
        /// Holds the context of the thread that called StartBackgroundSync. It is null when that
        /// thread has none, and then the completion message is sent on the sync thread itself.
        /// </summary>
        private SynchronizationContext? _syncContext;

        /// <summary>
        /// Carries status text: per-step counts, the no-new-data notice and error notices. It is
        /// raised on whatever thread is running the sync and is not marshalled to the captured
        /// context.
        /// </summary>
        public event Action<string>? DataUpdated;



        public DataSyncService(
            IPosSystemConnectionFactory posSystemConnectionFactory,
            IAlertService alertService,
            ILocalOrderRepository localOrderRepo,
            IMainAppDbConnectionFactory mainAppDbConnectionFactory,
            IPOSSystemOrderRepository posSystemOrderRepo,
            ILocalArticlesRepository localArticlesRepo,
            IPosSystemArticlesRepository posSystemArticlesRepo,
            IPOSSystemOrderDetailsRepository posSystemOrderDetailsRepo,
            ILocalOrderDetailsRepository localOrderDetailsRepo,
            IPosSystemWaitersRepository posSystemWaitersRepository,
            ILocalWaitersRepository localWaitersRepo,
            ILogger<DataSyncService> logger)
        {
            _logger = logger;
            _localOrderRepo = localOrderRepo;
            _posSystemOrderRepo = posSystemOrderRepo;
            _localArticlesRepo = localArticlesRepo;
            _posSystemArticlesRepo = posSystemArticlesRepo;
            _posSystemOrderDetailsRepo = posSystemOrderDetailsRepo;
            _localOrderDetailsRepo = localOrderDetailsRepo;
            _posSystemWaitersRepo = posSystemWaitersRepository;
            _localWaitersRepo = localWaitersRepo;
        }

        public void StartBackgroundSync()
        {
            using (_startLock.EnterScope())
            {

                if (_cts != null)
                {
                    return;
                }

                // The token is read into a local before Task.Run, so the loop keeps this start's
                // token even after StopBackgroundSync disposes and nulls _cts. Also passing the
                // token to Task.Run means a cancel that lands before the task starts keeps it from
                // running.
                _cts = new CancellationTokenSource();
                _syncContext = SynchronizationContext.Current;
                var token = _cts.Token;
                _ = Task.Run(() => RunTimerAsync(token), token);
                _logger.LogInformation("[SYNC] Background sync started.");
            }
        }

        // Sync loop using PeriodicTimer
        private async Task RunTimerAsync(CancellationToken ct)
        {
            // The first round runs only after the first 20-second tick, not at start. A cancelled
            // token ends the tick wait with OperationCanceledException, which returns from the
            // loop.
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(20));
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    await timer.WaitForNextTickAsync(ct).ConfigureAwait(false);
                    await PerformSyncAsync(ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "[SYNC] Sync tick failed, retrying in 20s");
                    //THIS EVENT EXISTS JUST BECACUSE IF THERE IS NO CONNECTION OR SOMETHING IS NOT RIGHT
                    //I WANT TO TELL THE USER SOMETHING ISN'T OK
                    DataUpdated?.Invoke("Sync connection error. Retrying...");

                }

            }
        }


        // These are orchestrator methods for synhronization very linear, calling methodse one by one sends messages
        //to db to copy'n paste logic.
        //Database to Database sync mechanism
        public async Task PerformSyncAsync(CancellationToken ct = default, bool swallowException = true)
        {
            // Records whether this call took the semaphore, so the finally releases only a slot
            // this call holds. A skipped or cancelled wait must not release.
            bool lockAcquired = false;

            try
            {

                // With a zero timeout, a call made while another round runs (a timer tick
                // overlapping a direct call) returns at once, with no sync and no completion
                // message. A token that is already cancelled throws instead, and the catch below
                // handles that.
                if(!await _syncLock.WaitAsync(0, ct))
                {
                    return;
                }
                lockAcquired = true;

                // Articles, waiters, receipts and receipt lines run in that order and each step
                // awaits the previous one; an exception in one step skips the later ones for this
                // round.
                var articlesList = await SyncArticlesAsync(ct).ConfigureAwait(false);

                var waitersList = await SyncWaitersAsync(ct).ConfigureAwait(false);

                var ordersList = await SyncOrdersAsync(ct).ConfigureAwait(false);

                var orderDetailsList = await SyncOrdersDetailsAsync(ct).ConfigureAwait(false);

                // The "no new data" message is sent only when every step copied nothing; any
                // copied row already produced its own message.
                if(articlesList.Count == 0  &&  waitersList.Count == 0 && ordersList.Count == 0 && orderDetailsList.Count == 0)
                {
                    DataUpdated?.Invoke("No new data to sync.");
                    
                }

                // The screens that show synced data reload when a round has completed; the message
                // goes to the context StartBackgroundSync was called on (the UI thread), else is
                // sent on this thread.
                SendOrPostCallback send = _ => WeakReferenceMessenger.Default.Send(new SyncCompletedMessage());
                if (_syncContext is null) send(null); else _syncContext.Post(send, null);


            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the round quietly, with no error text and no completion
                // message. This holds even when swallowException is false.
                return;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[SYNC] Critical sync failure");
                DataUpdated?.Invoke("Sync failed, will retry.");
                // The timer loop relies on the default of true. A direct caller that passes false
                // gets the exception rethrown after it has been logged and reported through
                // DataUpdated.
                if (!swallowException)
                {
                    throw;
                }
            }
            finally
            {
                if (lockAcquired)
                {
                    _syncLock.Release();
                }
            }
        }

        /// <summary>
        /// Example: with a local max of 120 and POS rows 121, 125 and 130, three rows are inserted
        /// and the message names 130 as the new max. The last element is the highest because the
        /// POS query sorts ascending. A second round then asks only for IDs above 130, provided the
        /// bulk insert stored those rows.
        /// </summary>
        private async Task<List<POSSystemArticles>> SyncArticlesAsync(CancellationToken ct)
        {
            var maxArticleId = await _localArticlesRepo.GetMaxArticleIdAsync(ct).ConfigureAwait(false);

            // A null result becomes an empty list, so the caller can always read Count.
            var articlesList = (await _posSystemArticlesRepo.GetPOSSystemArticlesAsync(maxArticleId, ct).ConfigureAwait(false))?.ToList()
                                   ?? [];


            if (articlesList.Count > 0)
            {
                await _localArticlesRepo.BulkInsertArticlesAsync(articlesList, ct).ConfigureAwait(false);

                var message = $"Synced {articlesList.Count} articles. New Max ID: {articlesList[^1].ArtikalId}";
                _logger.LogInformation("[SYNC] {Message}", message);
                DataUpdated?.Invoke(message);

            }

            return articlesList;

        }

        /// <summary>
        /// Works like the article step, keyed on RacunId. The reported max uses Max, so it holds
        /// whatever order the rows arrive in; for example, rows 51 and 49 report 51. When nothing
        /// is fetched, nothing is inserted and no message is raised.
        /// </summary>
        private async Task<List<POSSystemOrder>> SyncOrdersAsync(CancellationToken ct)
        {
            var maxOrderId = await _localOrderRepo.GetMaxRacunIdAsync(ct).ConfigureAwait(false);

            //Get all orders from POSSystem5 based on the max ID...
            var ordersList = (await _posSystemOrderRepo.GetPOSSystemOrdersAsync(maxOrderId, ct).ConfigureAwait(false))?.ToList()
                             ?? [];

            //If nothing is found in POSSystem5 DB
            if (ordersList.Count == 0) return ordersList;

            await _localOrderRepo.BulkInsertOrdersAsync(ordersList, ct).ConfigureAwait(false);

            var message = $"Synced {ordersList.Count} orders. New Max ID: {ordersList.Max(x => x.RacunId)}";
            _logger.LogInformation("[SYNC] {Message}", message);
            DataUpdated?.Invoke(message);

            return ordersList;
        }

        /// <summary>
        /// Works like the article step, keyed on StavkaId. The message takes the last element's
        /// StavkaId, which is the highest only when the repository returns rows in ascending order.
        /// </summary>
        private async Task<List<POSSystemOrderDetails>> SyncOrdersDetailsAsync(CancellationToken ct)
        {

            var maxOrderDetailsId = await _localOrderDetailsRepo.GetMaxStavkaIdAsync(ct).ConfigureAwait(false);

            var orderDetailsList = (await _posSystemOrderDetailsRepo.GetPOSSystemOrderDetailsAsync(maxOrderDetailsId, ct).ConfigureAwait(false))?.ToList()
                                   ?? [];



            if (orderDetailsList.Count > 0)
            {
                await _localOrderDetailsRepo.BulkInsertOrdersDetailsAsync(orderDetailsList, ct).ConfigureAwait(false);

                var message = $"Synced {orderDetailsList.Count} order details. New Max ID: {orderDetailsList[^1].StavkaId}";
                _logger.LogInformation("[SYNC] {Message}", message);
                DataUpdated?.Invoke(message);

            }

            return orderDetailsList;


        }

        /// <summary>
        /// Works like the article step, keyed on UserID, and the message takes the last element's
        /// UserID.
        /// </summary>
        private async Task<List<POSSystemWaiters>> SyncWaitersAsync(CancellationToken ct)
        {

            var maxUserID = await _localWaitersRepo.GetMaxUserIdAsync(ct).ConfigureAwait(false);

            var waitersList = (await _posSystemWaitersRepo.GetPOSSystemWaitersAsync(maxUserID, ct).ConfigureAwait(false))?.ToList()
                              ?? [];



            if (waitersList.Count > 0)
            {
                await _localWaitersRepo.BulkInsertWaitersAsync(waitersList, ct).ConfigureAwait(false);

                var message = $"Synced {waitersList.Count} waiters. New Max ID: {waitersList[^1].UserID}";
                _logger.LogInformation("[SYNC] {Message}", message);
                DataUpdated?.Invoke(message);

            }
            return waitersList;

        }


        /// <summary>
        /// Cancelling ends the loop's tick wait. Disposing and nulling the source lets a later
        /// StartBackgroundSync create a fresh one.
        /// </summary>
        public void StopBackgroundSync()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
                _logger.LogInformation("[SYNC] Background sync stopped.");
            }
        }

        //I want to make sure to stop background sync if not stoped on app onClosing events
        public void Dispose()
        {
            // Stopping first cancels the loop. Setting DataUpdated to null drops every subscriber,
            // so the service no longer holds references to them. The semaphore is disposed last.
            StopBackgroundSync();
            DataUpdated = null;
            _syncLock.Dispose();
        }

    }
}
