/*
 * Shows the item lines of one open table and lets the user reload them and print a receipt for
 * them. Loading fetches the table's items. When they span more than one group number, it splits
 * them into per-group tabs; otherwise it keeps them in one flat list. ActiveGroupItems and
 * UkupnaSuma switch between those two sources based on HasMultipleGroups. Printing works on
 * whatever ActiveGroupItems currently holds and runs these steps in order: trial-mode,
 * already-printed and waiter checks, then lock, print and confirm. The constructor starts the
 * first load, and a SyncCompletedMessage starts another one until Dispose unregisters.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Factories.OpenTablesScreenViewModelFactory;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.Printing;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Application.Messages;
using CommunityToolkit.Mvvm.Messaging;
using PregledArtikala.Application.Navigation;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Application.Repositories.Settings;
using PregledArtikala.Application.Services.Licensing;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.Models.Local;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Application.ViewModels
{
    public partial class OpenTablesDetailsScreenViewModel : ViewModelBase, IRecipient<SyncCompletedMessage>
    {
        private readonly IPosSystemOpenTablesDetailsRepository _detailsRepository;
        private readonly IOpenTablesScreenViewModelFactory _backFactory;
        private readonly ILocalOpenTablesTrackingRepository _localOpenTablesTrackingRepository;
        private readonly IAlertService _alertService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IReceiptPrinter _receiptPrinter;
        private readonly IAppSession _appSession;
        private readonly IUserSessionService _sessionService;
        private readonly ILogger<OpenTablesDetailsScreenViewModel> _logger;
        private readonly NavigationStore _navigationStore;

        /// <summary>
        /// Changing the tab re-raises ActiveGroupItems and UkupnaSuma, so the list and total on
        /// screen follow the selected group.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ActiveGroupItems), nameof(UkupnaSuma))]
        private GroupTab? _selectedGroupTab;

        /// <summary>
        /// This raises no change for the two derived properties, which is why LoadDetailsAsync
        /// raises them itself at the end.
        /// </summary>
        [ObservableProperty]
        private bool _hasMultipleGroups;

        /// <summary>
        /// In flat mode this sums Kolicina times Cena over lines with Stornirano equal to 0. For
        /// example, 2 × 150 plus 1 × 80, with a third line cancelled, gives 380. In group mode it
        /// uses the selected tab's GroupTotal, or 0 when no tab is selected. The printed total is
        /// computed differently, from UkupnaCena.
        /// </summary>
        public decimal UkupnaSuma
        {
            get
            {
                if (!HasMultipleGroups)
                {
                    return OrderDetails
                        .Where(i => i.Stornirano == 0)
                        .Sum(i => i.Kolicina * i.Cena);
                }
                return SelectedGroupTab?.GroupTotal ?? 0;
            }
        }

        /// <summary>
        /// In flat mode this returns the live OrderDetails collection. In group mode with no
        /// selected tab, it returns a new empty collection on each read.
        /// </summary>
        public ObservableCollection<POSSystemOpenTableItemsDetail> ActiveGroupItems
        {
            get
            {
                if (!HasMultipleGroups)
                {
                    return OrderDetails;
                }
                return SelectedGroupTab?.Items ?? new ObservableCollection<POSSystemOpenTableItemsDetail>();
            }
        }

        public ObservableCollection<POSSystemOpenTableItemsDetail> OrderDetails { get; } = new();
        public ObservableCollection<GroupTab> GroupTabs { get; } = new();

        private readonly int _tableId;
        /// <summary>
        /// This is compared with the current user's ID in PrintReceipt to decide who may print.
        /// </summary>
        private readonly int _tableWaiterId;

        [ObservableProperty]
        private string _displayTableName;

        public OpenTablesDetailsScreenViewModel(
            int tableId,
            string tableName,
            int tableWaiterId,
            IPosSystemOpenTablesDetailsRepository detailsRepository,
            IOpenTablesScreenViewModelFactory backFactory,
            IAlertService alertService,
            NavigationStore navigationStore,
            IReceiptPrinter receiptPrinter,
            IAppSettingsRepository appSettingsRepository,
            ILocalOpenTablesTrackingRepository localOpenTablesTrackingRepository,
            IAppSession appSession,
            IUserSessionService sessionService,
            ILogger<OpenTablesDetailsScreenViewModel> logger)
        {
            _tableId = tableId;
            _tableWaiterId = tableWaiterId;
            _displayTableName = tableName;
            _detailsRepository = detailsRepository;
            _backFactory = backFactory;
            _alertService = alertService;
            _navigationStore = navigationStore;
            _receiptPrinter = receiptPrinter;
            _appSettingsRepository = appSettingsRepository;
            _localOpenTablesTrackingRepository = localOpenTablesTrackingRepository;
            _appSession = appSession;
            _sessionService = sessionService;
            _logger = logger;

            // Each SyncCompletedMessage triggers Receive, which reloads the items. Dispose removes
            // this registration.
            WeakReferenceMessenger.Default.Register<SyncCompletedMessage>(this);

            // The task is not awaited, so the constructor returns while loading continues. Errors
            // are caught inside LoadDetailsAsync.
            LoadDetailsAsync();
        }

        [RelayCommand]
        private async Task LoadDetailsAsync()
        {
            try
            {
                IsBusy = true;

                var items = (await _detailsRepository.GetOpenTableItemsDetails(_tableId, CancellationToken.None)).ToList();

                // Both collections are cleared first, so a reload replaces the previous contents
                // instead of appending to them.
                OrderDetails.Clear();
                GroupTabs.Clear();

                // For example, items in groups 2, 1 and 2 give [1, 2], which means two tabs in
                // ascending order.
                var groupNumbers = items.Select(i => i.Grupa).Distinct().OrderBy(g => g).ToList();

                // A single group, or no items at all, takes the flat path. An empty result leaves
                // an empty list and a total of 0.
                if (groupNumbers.Count > 1)
                {
                    HasMultipleGroups = true;
                    foreach (var grupa in groupNumbers)
                    {
                        var groupItems = items.Where(i => i.Grupa == grupa);
                        GroupTabs.Add(new GroupTab(grupa, groupItems));
                    }
                    // This selects the tab with the lowest group number. The setter's
                    // notifications refresh ActiveGroupItems and UkupnaSuma.
                    SelectedGroupTab = GroupTabs.FirstOrDefault();
                }
                else
                {
                    HasMultipleGroups = false;
                    foreach (var item in items)
                    {
                        OrderDetails.Add(item);
                    }
                }

                // Refilling OrderDetails and setting HasMultipleGroups do not notify these
                // computed properties, so both are raised here once the data is in place.
                OnPropertyChanged(nameof(UkupnaSuma));
                OnPropertyChanged(nameof(ActiveGroupItems));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[OPEN-TABLE] Failed to load items for table {TableId}", _tableId);
                // Every kind of load failure shows this same message.
                _alertService.ShowAlert("Error loading table items. Please update your POS system.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task PrintReceipt()
        {
            // The trial check runs before IsBusy is set, so a blocked print never shows the busy
            // state.
            if (_appSession.IsTrialMode)
            {
                _alertService.ShowAlert("Print is not available in Trial mode.");
                return;
            }

            try
            {
                IsBusy = true;
                // Only non-cancelled lines of the current view are used, so in group mode a print
                // covers just the selected group.
                var currentItems = ActiveGroupItems.Where(x => x.Stornirano == 0).ToList();

                // With nothing to print, the method returns without an alert; finally still clears
                // IsBusy.
                if (!currentItems.Any()) return;

                var currentStavkaIds = currentItems.Select(x => x.StavkaId).ToList();
                var currentRazdvajanjeIds = currentItems.Select(x => x.RazdvajanjeStavkaReferenceID).ToList();

                // The check receives both the StavkaId and RazdvajanjeStavkaReferenceID lists. A
                // true result blocks the whole print.
                var alreadyPrinted = await _localOpenTablesTrackingRepository
                    .HasAnyPrintedItemAsync(currentStavkaIds, currentRazdvajanjeIds, CancellationToken.None);

                if (alreadyPrinted)
                {
                    _logger.LogWarning("[PRINT] Blocked — table {TableId} already printed (StavkaIds: {Ids})",
                        _tableId, string.Join(",", currentStavkaIds));
                    _alertService.ShowAlert("This table has already been printed.");
                    return;
                }

                // Admins skip this check. For anyone else, a null CurrentUser compares unequal to
                // the waiter ID and so is refused.
                if (!_sessionService.IsAdmin && _sessionService.CurrentUser?.UserID != _tableWaiterId)
                {
                    _alertService.ShowAlert("Only the waiter who opened this table can print.");
                    return;
                }

                var settings = await _appSettingsRepository.GetAsync();

                // Lines with Cena of 0 are left off the receipt, but they stay in currentItems and
                // are still locked and confirmed. Kolicina is rounded up, so 0.5 prints as 1 and
                // 1.2 as 2.
                var printableItems = currentItems
                    .Where(x => x.Cena != 0)
                    .Select(x => new LocalDbOrderDetails
                    {
                        NazivArtikla = x.NazivArtikla,
                        PojedinacnaCena = x.Cena,
                        UkupnaCena = x.UkupnaCena,
                        Modifier = x.Modifier,
                        Kolicina = (int)Math.Ceiling(x.Kolicina),
                        WaiterName = x.WaiterName,
                        Datum = x.DatumNarudzbine
                    })
                    .ToList();

                decimal groupTotal = printableItems.Sum(x => x.UkupnaCena);

                // The lock comes before printing and confirmation after it. If PrintAsync throws,
                // ConfirmPrintSuccess is not reached and the catch shows the printer alert.
                await _localOpenTablesTrackingRepository.LockItemsForPrinting(currentItems, CancellationToken.None);

                await _receiptPrinter.PrintAsync(settings.PrinterName, settings.PaperWidthMm, _tableId,
                    printableItems, groupTotal, settings.HeaderText, settings.FooterText, settings.ItemsHeaderName);

                var stavkaIds = currentItems.Select(x => x.StavkaId).ToList();
                await _localOpenTablesTrackingRepository.ConfirmPrintSuccess(stavkaIds, CancellationToken.None);

                _logger.LogInformation("[PRINT] Table {TableId} printed — {Count} items, total {Total:N2}, printer {Printer}",
                    _tableId, printableItems.Count, groupTotal, settings.PrinterName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[PRINT] Failed for table {TableId}", _tableId);
                _alertService.ShowAlert("Error during printing. Please check your printer.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private void NavigateBack()
        {
            // Going back builds a fresh list screen through the factory instead of reusing a
            // previous instance.
            _navigationStore.CurrentViewModel = _backFactory.CreateOpenTablesScreenViewModel();
        }

        public void Receive(SyncCompletedMessage message)
        {
            // The reload is started without awaiting; LoadDetailsAsync handles its own errors.
            LoadDetailsAsync();
        }

        public override void Dispose()
        {
            WeakReferenceMessenger.Default.Unregister<SyncCompletedMessage>(this);
            base.Dispose();
        }
    }
}
