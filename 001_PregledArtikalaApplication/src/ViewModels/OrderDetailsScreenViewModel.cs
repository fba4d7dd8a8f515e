/*
 * Shows the line items of one receipt, lets the user print it, and goes back to the order list.
 * The receipt id given at construction drives everything. The constructor starts a load that fills
 * OrderDetails and sums each row's UkupnaCena into UkupnaSuma. The print command reuses that
 * collection and total, reloading first only when the collection is empty. Printing is blocked in
 * trial mode or when the tracking repository refuses it, and a successful print is followed by a
 * status change in that repository. IsBusy is raised for each command and cleared in finally
 * blocks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PregledArtikala.Application.Factories.OrdersScreenViewModelFactory;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.Printing;
using PregledArtikala.Application.Navigation;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.Repositories.Settings;
using PregledArtikala.Application.Services.Licensing;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.Models.Local;
using Microsoft.Extensions.Logging;

namespace PregledArtikala.Application.ViewModels;

public partial class OrderDetailsScreenViewModel : ViewModelBase
{
    #region Constructor
        private readonly ILocalQueriesRepository _localQueriesRepository;
        private readonly ILocalOrdersTrackingRepository _localOrdersTrackingRepository;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IReceiptPrinter _receiptPrinter;
        private readonly ILogger<OrderDetailsScreenViewModel> _logger;
        /// <summary>
        /// Set once from the constructor; every query, print check, print and status update targets
        /// this id.
        /// </summary>
        private readonly int _racunId;
        private readonly NavigationStore _navigationStore;
        private readonly IOrdersScreenViewModelFactory _ordersScreenViewModelFactory;
        private readonly IAlertService _alertService;
        private readonly IAppSession _appSession;

        public OrderDetailsScreenViewModel(ILocalQueriesRepository localQueriesRepository, int racunId, NavigationStore navigationStore, IOrdersScreenViewModelFactory ordersScreenViewModelFactory, ILocalOrdersTrackingRepository localOrdersTrackingRepository, IAlertService alertService, IAppSettingsRepository appSettingsRepository, IReceiptPrinter receiptPrinter, IAppSession appSession, ILogger<OrderDetailsScreenViewModel> logger)
        {
            _localQueriesRepository = localQueriesRepository;
            _racunId = racunId;
            _navigationStore = navigationStore;
            _ordersScreenViewModelFactory = ordersScreenViewModelFactory;
            _localOrdersTrackingRepository = localOrdersTrackingRepository;
            _alertService = alertService;
            _appSettingsRepository = appSettingsRepository;
            _receiptPrinter = receiptPrinter;
            _appSession = appSession;
            _logger = logger;
            // The load is started without being awaited, so the constructor returns before any
            // rows arrive and the screen fills in once the query completes; a failed load is
            // logged and shown.
            LoadDetailsAsync().ContinueWith(t =>
            {
                _logger.LogError(t.Exception, "[ORDER-DETAILS] Failed to load receipt {RacunId}", _racunId);
                _alertService.ShowAlert("Error loading receipt items.");
            }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Only defers to the base class; this view model registers nothing of its own to release.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    #endregion

    // Cached local query result for the receipt we are viewing.
    public ObservableCollection<LocalDbOrderDetails> OrderDetails { get; } = new();

    // Receipt id being displayed.
    [ObservableProperty]
    private int displayRacunId;

    /// <summary>
    /// Sum of UkupnaCena over the loaded rows, rebuilt from zero on each load. For example, rows of
    /// 120.50 and 79.50 give 200.00.
    /// </summary>
    [ObservableProperty]
    private decimal ukupnaSuma;

    #region Commands
        [RelayCommand]
        private async Task LoadDetailsAsync()
        {
                   try
            {
                IsBusy = true;
                DisplayRacunId = _racunId;
                // CancellationToken.None means leaving the screen does not cancel the query.
                var loaded = await _localQueriesRepository.GetOrderDetailsByIdAsync(_racunId, CancellationToken.None);
                // Clearing after the await means a repeated load replaces the previous rows
                // instead of appending to them.
                OrderDetails.Clear();
                decimal currentTotal = 0;
                foreach (var order in loaded)
                {
                    OrderDetails.Add(order);
                    currentTotal += order.UkupnaCena;
                }
                // Assigned once after the loop, so the total changes once per load and not per
                // row.
                UkupnaSuma = currentTotal;
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task PrintReceipt()
        {
            // This check comes before IsBusy is set, so a blocked print never toggles the busy
            // flag.
            if (_appSession.IsTrialMode)
            {
                _alertService.ShowAlert("Print is not available in Trial mode.");
                return;
            }

            try
            {
                IsBusy = true;

                // A false result stops the print, and the log treats it as the receipt having
                // already been printed.
                var canOrderBePrinted = await _localOrdersTrackingRepository.CanOrderBePrinted(_racunId, CancellationToken.None);
                if (canOrderBePrinted == false)
                {
                    _logger.LogWarning("[PRINT] Blocked — receipt {RacunId} already printed", _racunId);
                    _alertService.ShowAlert($"Receipt for RacunId: {_racunId} is already printed.");
                    // Returning inside the try still runs the finally, so IsBusy is cleared.
                    return;
                }

                // Read before any reload; it supplies the printer name, paper width and the
                // header, footer and items-header texts passed to the printer.
                var settings = await _appSettingsRepository.GetAsync();

                // Covers a print started before the constructor's load has filled the collection,
                // or after a load that returned no rows.
                if (OrderDetails.Count == 0)
                {
                    await LoadDetailsAsync();
                    // The load's finally cleared the busy flag, and printing is still to come.
                    IsBusy = true;
                }

                await _receiptPrinter.PrintAsync(settings.PrinterName, settings.PaperWidthMm, _racunId, OrderDetails, UkupnaSuma, settings.HeaderText, settings.FooterText, settings.ItemsHeaderName);

                // Runs only after PrintAsync returns without throwing. If printing throws, the
                // catch skips this step, so the receipt's status is left unchanged.
                await _localOrdersTrackingRepository.PrintOrderAndChangeStatus(_racunId, CancellationToken.None);

                _logger.LogInformation("[PRINT] Receipt {RacunId} printed successfully", _racunId);
            }
            catch (Exception ex)
            {
                // Failures from the check, the settings read, the reload, the printer or the
                // status change all end here with the same message to the user.
                _logger.LogError(ex, "[PRINT] Failed for receipt {RacunId}", _racunId);
                _alertService.ShowAlert("Error printing receipt. Check printer settings.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private void NavigateBack()
        {
            // Builds a new orders view model each time, and its constructor reloads the list; this
            // screen keeps no reference to it.
            var ordersScreenViewModel = _ordersScreenViewModelFactory.CreateOrdersScreenViewModel();
            _navigationStore.CurrentViewModel = ordersScreenViewModel;
        }
    #endregion
}
