/*
 * Owns the application's root screen: it starts on a login view model, swaps to a shell view model
 * on login and back to a fresh login view model on logout, disposing the outgoing one if it is
 * disposable. Construction also launches a fire-and-forget startup routine. That routine checks
 * both database connections in parallel, seeds local settings from the POS system owner info when
 * they are empty, runs one sync and then starts background sync. Messages raised by the sync
 * service are marshalled onto the captured UI context. Dispose detaches from the sync service,
 * stops background sync and disposes the current root view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.ConnectionsCheck.POSSystemConnectionCheck;
using PregledArtikala.Application.Factories.HomeScreenViewModelFactory;
using PregledArtikala.Application.Factories.ShellScreenViewModelFactory;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.ConnectionsCheck.MainDbConnectionCheck;
using PregledArtikala.Application.Interfaces.DataSyncService;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Application.Repositories.PosSystemDb;

namespace PregledArtikala.Application.ViewModels.Base
{
    public partial class MainScreenViewModel : ViewModelBase, IDisposable
    {
        private readonly ILoginScreenViewModelFactory _loginViewModelFactory;
        private readonly IShellScreenViewModelFactory _shellViewModelFactory;
        private readonly IPosSystemConnectionCheck _posSystemConnectionCheck;
        private readonly IPosSystemCompanySettingsRepository _posSystemSettingsRepo;
        private readonly ILocalSettingsRepository _localSettingsRepo;
        private readonly IMainDbConnectionCheck _mainAppDbConnectionCheck;
        private readonly IAlertService _alertService;
        private readonly IDataSyncService _dataSyncService; 
        /// <summary>
        /// Stays null when the constructor runs without a synchronization context, and in that case
        /// sync messages are silently dropped rather than shown.
        /// </summary>
        private readonly SynchronizationContext? _uiContext;

        [ObservableProperty]
        private ObservableObject? _currentRootViewModel;

        [ObservableProperty]
        private string lastSyncMessage = "System ready";

        [ObservableProperty]
        private string dbName = "Not Connected";

        public MainScreenViewModel(
            ILoginScreenViewModelFactory loginViewModelFactory,
            IShellScreenViewModelFactory shellViewModelFactory,
            IPosSystemConnectionCheck posSystemConnectionCheck,
            IAlertService alertService,
            IDataSyncService dataSyncService,
            IMainDbConnectionCheck mainAppDbConnectionCheck,
            IPosSystemCompanySettingsRepository posSystemSettingsRepo,
            ILocalSettingsRepository localSettingsRepo)
        {
            _loginViewModelFactory = loginViewModelFactory;
            _shellViewModelFactory = shellViewModelFactory;
            _posSystemConnectionCheck = posSystemConnectionCheck;
            _mainAppDbConnectionCheck = mainAppDbConnectionCheck;
            _alertService = alertService;
            _dataSyncService = dataSyncService;
            _posSystemSettingsRepo = posSystemSettingsRepo;
            _localSettingsRepo = localSettingsRepo;

            CurrentRootViewModel = _loginViewModelFactory.CreateLoginScreenViewModel(OnLoginSuccess);
            // The context is captured before the event subscription and before startup begins, so
            // any message raised during the first sync can already be posted.
            _uiContext = SynchronizationContext.Current;
            _dataSyncService.DataUpdated += OnDataUpdated_DataSyncService;
            // The task is discarded, so every exception must be handled inside
            // InitializationAsync; it runs synchronously only until its first await.
            _ = InitializationAsync();
        }

        private void OnDataUpdated_DataSyncService(string message)
        {
            // Post queues the update onto the UI context instead of running it on the sync
            // service's thread, so bound views are notified on the UI thread.
            _uiContext?.Post(_ => LastSyncMessage = message, null);
        }

        private void OnLoginSuccess()
        {
            // Clean up login VM before switching
            (CurrentRootViewModel as IDisposable)?.Dispose();
            CurrentRootViewModel = _shellViewModelFactory.CreateShellViewModel(OnLogoutRequested);
        }

        private void OnLogoutRequested()
        {
            // Clean up shell VM before switching
            (CurrentRootViewModel as IDisposable)?.Dispose();
            CurrentRootViewModel = _loginViewModelFactory.CreateLoginScreenViewModel(OnLoginSuccess);
        }

        private async Task InitializationAsync()
        {
            try
            {
                IsBusy = true;

                // Both checks are started before either is awaited, so they run concurrently;
                // after WhenAll, reading Result does not block.
                Task<(bool IsSuccess, string DbName)> posSystemTask = _posSystemConnectionCheck.GetCurrentDatabaseNameAsync();
                Task<(bool IsSuccess, string DbName)> mainDbTask = _mainAppDbConnectionCheck.GetCurrentDatabaseNameAsync();

                await Task.WhenAll(posSystemTask, mainDbTask);

                var (posSourceDbIsSuccess, posSourceDbName) = posSystemTask.Result;
                var (mainDbIsSuccess, mainDbName) = mainDbTask.Result;

                // The POS system result is checked first, so when both checks fail only the POS
                // system error is reported.
                if (!posSourceDbIsSuccess) 
                    throw new InvalidOperationException($"Unable to connect to the POS system source database: {posSourceDbName}");
                
                if (!mainDbIsSuccess)
                    throw new InvalidOperationException($"Unable to connect to the MainDb database: {mainDbName}");

                // Set only after both connections succeed, so on failure the display keeps "Not
                // Connected".
                DbName = posSourceDbName;

                // If the owner info has no value, local settings stay empty and seeding is
                // attempted again on the next startup.
                if (await _localSettingsRepo.IsSettingsEmptyAsync())
                {
                    var ownerInfo = await _posSystemSettingsRepo.GetOwnerInfoAsync();
                    if(ownerInfo.HasValue)
                    {
                        await _localSettingsRepo.InitializeSettingsAsync(printerName: ownerInfo.Value.PrinterName);
                    }
                }

                // The first sync is awaited before background sync starts, and it cannot be
                // cancelled from here.
                await _dataSyncService.PerformSyncAsync(CancellationToken.None);
                _dataSyncService.StartBackgroundSync();
            }
            catch (OperationCanceledException)
            {
                // The finally block still clears IsBusy on this early return.
                return; 
            }
            catch (SqlException ex)
            {
                _alertService.ShowFatalErrorAndTerminate($"Database Connection Failed: {ex.Message}");
            }
            catch (Exception ex) 
            {
                _alertService.ShowFatalErrorAndTerminate($"An unexpected startup error occurred: {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override void Dispose()
        {
            // Unsubscribing first means this instance no longer receives sync messages once
            // background sync is stopped.
            if (_dataSyncService is not null)
            {
                _dataSyncService.DataUpdated -= OnDataUpdated_DataSyncService;
                _dataSyncService.StopBackgroundSync();
            }

            // Clean up child VMs
            (CurrentRootViewModel as IDisposable)?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
