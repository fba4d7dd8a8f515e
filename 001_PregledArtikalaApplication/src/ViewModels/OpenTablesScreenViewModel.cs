/*
 * Lists the currently open tables and opens the details screen for the one the user picks.
 * OpenTables changes only in OnTablesRefreshed, which runs on the sync service's TablesRefreshed
 * event and is posted to the synchronization context captured at construction. LoadOpenTablesAsync
 * and SyncCompletedMessage only ask the service to refresh. The constructor subscribes to the
 * event, starts the service, registers with the messenger and begins a first load. Dispose undoes
 * the subscription, the start and the registration.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Factories.OpenTablesDetailsScreenViewModelFactory;
using PregledArtikala.Application.Interfaces.DataSyncService;
using PregledArtikala.Application.Messages;
using CommunityToolkit.Mvvm.Messaging;
using PregledArtikala.Application.Navigation;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.ViewModels
{
    public partial class OpenTablesScreenViewModel : ViewModelBase, IRecipient<SyncCompletedMessage>
    {
        private readonly IOpenTableSyncService _syncService;
        private readonly NavigationStore _navigationStore;
        private readonly IOpenTableDetailsScreenViewModelFactory _detailsFactory;
        private readonly ILogger<OpenTablesScreenViewModel> _logger;
        /// <summary>
        /// This is captured on the constructing thread. If it is null, posted updates are skipped
        /// because of the null-conditional call in OnTablesRefreshed.
        /// </summary>
        private readonly SynchronizationContext? _uiContext;

        /// <summary>
        /// This is computed from the collection and not raised automatically, so OnTablesRefreshed
        /// raises it after each refill.
        /// </summary>
        public bool HasNoTables => OpenTables.Count == 0;

        public ObservableCollection<POSSystemOpenTables> OpenTables { get; } = new();

        public OpenTablesScreenViewModel(
            IOpenTableSyncService syncService,
            NavigationStore navigationStore,
            IOpenTableDetailsScreenViewModelFactory detailsFactory,
            ILogger<OpenTablesScreenViewModel> logger)
        {
            _syncService = syncService;
            _navigationStore = navigationStore;
            _detailsFactory = detailsFactory;
            _logger = logger;
            _uiContext = SynchronizationContext.Current;

            _syncService.TablesRefreshed += OnTablesRefreshed;
            _syncService.Start();
            WeakReferenceMessenger.Default.Register<SyncCompletedMessage>(this);
            LoadOpenTablesAsync();
        }

        private void OnTablesRefreshed(IEnumerable<POSSystemOpenTables> updatedTables)
        {
            // The update is queued onto the captured context. updatedTables is enumerated there,
            // after this handler has returned.
            _uiContext?.Post(_ =>
            {
                // Each refresh replaces the whole list instead of merging into it.
                OpenTables.Clear();
                foreach (var table in updatedTables)
                    OpenTables.Add(table);
                OnPropertyChanged(nameof(HasNoTables));
            }, null);
        }

        [RelayCommand]
        public async Task LoadOpenTablesAsync()
        {
            try
            {
                IsBusy = true;
                await Task.Delay(500);
                // The list is not filled here; OpenTables changes only when TablesRefreshed fires.
                await _syncService.RefreshTablesAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[OPEN-TABLES] Failed to refresh tables");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private void NavigateToTableDetails(POSSystemOpenTables selectedTable)
        {
            // A null selection is ignored.
            if (selectedTable == null) return;

            // WaiterId is passed on so the details screen can limit printing to that waiter or an
            // admin.
            var detailsScreenViewModel = _detailsFactory.CreateOpenTablesDetailsScreenViewModel(
                selectedTable.TableID,
                selectedTable.TableName,
                selectedTable.WaiterId);
            _navigationStore.CurrentViewModel = detailsScreenViewModel;
        }

        public override void Dispose()
        {
            // The handler is detached before the service is stopped.
            _syncService.TablesRefreshed -= OnTablesRefreshed;
            _syncService.Stop();
            WeakReferenceMessenger.Default.Unregister<SyncCompletedMessage>(this);
            base.Dispose();
        }

        public void Receive(SyncCompletedMessage message)
        {
            // The refresh is started without awaiting; LoadOpenTablesAsync logs its own failures.
            LoadOpenTablesAsync();
        }
    }
}
