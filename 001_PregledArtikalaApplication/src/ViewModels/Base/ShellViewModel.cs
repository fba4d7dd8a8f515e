using CommunityToolkit.Mvvm.Input;
using PregledArtikala.Application.Factories.ItemsScreenViewModelFactory;
using PregledArtikala.Application.Factories.OpenTablesScreenViewModelFactory;
using PregledArtikala.Application.Factories.OrdersScreenViewModelFactory;
using PregledArtikala.Application.Factories.RegisterHwIdViewModelFactory;
using PregledArtikala.Application.Factories.SettingsScreenViewModelFactory;
using PregledArtikala.Application.Factories.TotalScreenViewModelFactory;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Application.Navigation;

namespace PregledArtikala.Application.ViewModels.Base
{
    /// <summary>
    /// The screen after login: shows the navigation store's current screen, opens on the articles
    /// screen, and builds a new screen through its factory on each navigate command.
    /// </summary>
    public partial class ShellViewModel : ViewModelBase
    {
        private readonly NavigationStore _navigationStore;
        private readonly IUserSessionService _userSessionService;
        private readonly IItemsScreenViewModelFactory _itemsFactory;
        private readonly IOpenTablesScreenViewModelFactory _openTablesFactory;
        private readonly IOrdersScreenViewModelFactory _ordersFactory;
        private readonly ITotalScreenViewModelFactory _totalFactory;
        private readonly ISettingsScreenViewModelFactory _settingsFactory;
        private readonly IRegisterHwIdViewModelFactory _registerHwIdFactory;
        private Action? _onLogout;

        public ViewModelBase? CurrentViewModel => _navigationStore.CurrentViewModel;

        public ShellViewModel(
            Action onLogout,
            NavigationStore navigationStore,
            IUserSessionService userSessionService,
            IItemsScreenViewModelFactory itemsFactory,
            IOpenTablesScreenViewModelFactory openTablesFactory,
            IOrdersScreenViewModelFactory ordersFactory,
            ITotalScreenViewModelFactory totalFactory,
            ISettingsScreenViewModelFactory settingsFactory,
            IRegisterHwIdViewModelFactory registerHwIdFactory)
        {
            _onLogout = onLogout;
            _navigationStore = navigationStore;
            _userSessionService = userSessionService;
            _itemsFactory = itemsFactory;
            _openTablesFactory = openTablesFactory;
            _ordersFactory = ordersFactory;
            _totalFactory = totalFactory;
            _settingsFactory = settingsFactory;
            _registerHwIdFactory = registerHwIdFactory;

            _navigationStore.CurrentViewModelChanged += OnCurrentViewModelChanged;
            NavigateToItems();
        }

        private void OnCurrentViewModelChanged() => OnPropertyChanged(nameof(CurrentViewModel));

        [RelayCommand]
        private void NavigateToItems() => _navigationStore.CurrentViewModel = _itemsFactory.CreateItemsScreenViewModel();

        [RelayCommand]
        private void NavigateToOpenTables() => _navigationStore.CurrentViewModel = _openTablesFactory.CreateOpenTablesScreenViewModel();

        [RelayCommand]
        private void NavigateToOrders() => _navigationStore.CurrentViewModel = _ordersFactory.CreateOrdersScreenViewModel();

        [RelayCommand]
        private void NavigateToTotal() => _navigationStore.CurrentViewModel = _totalFactory.CreateTotalScreenViewModel();

        [RelayCommand]
        private void NavigateToSettings() => _navigationStore.CurrentViewModel = _settingsFactory.CreateSettingsScreenViewModel();

        [RelayCommand]
        private void NavigateToRegisterHwId() =>
            _navigationStore.CurrentViewModel = _registerHwIdFactory.CreateRegisterHwIdViewModel(() => { });

        [RelayCommand]
        private void Logout()
        {
            _userSessionService.CurrentUser = null;
            _onLogout?.Invoke();
        }

        public override void Dispose()
        {
            _navigationStore.CurrentViewModelChanged -= OnCurrentViewModelChanged;
            _navigationStore.CurrentViewModel = null;
            _onLogout = null;
            base.Dispose();
        }
    }
}
