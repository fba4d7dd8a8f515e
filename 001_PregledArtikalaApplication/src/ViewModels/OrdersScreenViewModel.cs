/*
 * Lists order summaries and opens the details screen for the chosen one. The list is loaded at
 * construction and reloaded whenever a SyncCompletedMessage arrives through the default
 * weak-reference messenger. Registration happens in the constructor and unregistration in Dispose.
 * Each load replaces the contents of Orders with the repository's summary query, which runs on a
 * thread-pool thread.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PregledArtikala.Application.Factories.OrderDetailsScreenViewModelFactory;
using PregledArtikala.Application.Interfaces.Printing;
using PregledArtikala.Application.Messages;
using PregledArtikala.Application.Navigation;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.DTO;
using PregledArtikala.Entity.Models.Local;
using Microsoft.Extensions.Logging;

namespace PregledArtikala.Application.ViewModels;

public partial class OrdersScreenViewModel : ViewModelBase, IRecipient<SyncCompletedMessage>
{
    public ObservableCollection<LocalDbOrderDetails> OrderDetails { get; } = new();

    // Projection for Orders screen list.
    public ObservableCollection<OrderSummaryDTO> Orders { get; } = new();

    #region Constructor
        private readonly ILocalQueriesRepository _localQueriesRepository;
        private readonly IOrderDetailsScreenViewModelFactory _orderDetailsScreenViewModelFactory;
        private readonly NavigationStore _navigationStore;
        private readonly ILogger<OrdersScreenViewModel> _logger;

        public OrdersScreenViewModel(ILocalQueriesRepository localQueriesRepository, IOrderDetailsScreenViewModelFactory orderDetailsScreenViewModelFactory, NavigationStore navigationStore, ILogger<OrdersScreenViewModel> logger)
        {
            _localQueriesRepository = localQueriesRepository;
           _orderDetailsScreenViewModelFactory = orderDetailsScreenViewModelFactory;
           _navigationStore = navigationStore;
           _logger = logger;
            // Dispose unregisters this instance, so syncs that complete after that trigger no more
            // reloads.
            WeakReferenceMessenger.Default.Register<SyncCompletedMessage>(this);
            // Started without awaiting, so the constructor returns with an empty list; errors are
            // caught and logged inside the load itself.
            LoadOrdersAsync();
        }
    #endregion

    #region Receive Messages
        public void Receive(SyncCompletedMessage message)
        {
            // Each completed sync triggers a full reload rather than a merge, and the reload is
            // not awaited.
            LoadOrdersAsync();
        }

        public override void Dispose()
        {
            WeakReferenceMessenger.Default.Unregister<SyncCompletedMessage>(this);
            base.Dispose();
        }
    #endregion

    #region Commands
        [RelayCommand]
        private void NavigateToOrderDetails(OrderSummaryDTO selectedOrder)
        {
            // A null parameter does nothing, so no details screen is created without a selection.
            if (selectedOrder == null) return;
            var orderDetailsViewModel = _orderDetailsScreenViewModelFactory.CreateOrderDetailsScreenViewModel(selectedOrder.RacunId);
            _navigationStore.CurrentViewModel = orderDetailsViewModel;
        }

        [RelayCommand]
        private async Task LoadOrdersAsync()
        {
            try
            {
                    IsBusy = true;

                    // Every load waits 500 ms with IsBusy already raised before it queries.
                    await Task.Delay(500);

                    // An exception from the query surfaces at this await, before Orders.Clear, so
                    // a failed load leaves the previous list in place.
                    var result = await Task.Run(async () =>
                    {
                        return await _localQueriesRepository.GetOrderSummariesAsync(CancellationToken.None);
                    });

                    Orders.Clear();
                    foreach (var order in result)
                    {
                        Orders.Add(order);
                    }
            }
            catch (Exception ex)
            {
                // Failures are only logged here; the user gets no alert.
                _logger.LogError(ex, "[ORDERS] Failed to load orders");
            }
            finally
            {
                IsBusy = false;
            }
        }
    #endregion

}
