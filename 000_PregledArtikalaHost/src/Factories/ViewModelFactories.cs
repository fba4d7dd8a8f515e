using Microsoft.Extensions.DependencyInjection;
using PregledArtikala.Application.Factories.HomeScreenViewModelFactory;
using PregledArtikala.Application.Factories.ItemsScreenViewModelFactory;
using PregledArtikala.Application.Factories.OpenTablesDetailsScreenViewModelFactory;
using PregledArtikala.Application.Factories.OpenTablesScreenViewModelFactory;
using PregledArtikala.Application.Factories.OrderDetailsScreenViewModelFactory;
using PregledArtikala.Application.Factories.OrdersScreenViewModelFactory;
using PregledArtikala.Application.Factories.RegisterHwIdViewModelFactory;
using PregledArtikala.Application.Factories.SettingsScreenViewModelFactory;
using PregledArtikala.Application.Factories.ShellScreenViewModelFactory;
using PregledArtikala.Application.Factories.TotalScreenViewModelFactory;
using PregledArtikala.Application.ViewModels;
using PregledArtikala.Application.ViewModels.Base;

namespace PregledArtikala.Host.Factories
{
    // Each factory passes its runtime arguments in and takes the rest from the container.

    public class LoginScreenViewModelFactory(IServiceProvider services) : ILoginScreenViewModelFactory
    {
        public LoginScreenViewModel CreateLoginScreenViewModel(Action onLoginSuccess) =>
            ActivatorUtilities.CreateInstance<LoginScreenViewModel>(services, onLoginSuccess);
    }

    public class ShellScreenViewModelFactory(IServiceProvider services) : IShellScreenViewModelFactory
    {
        public ShellViewModel CreateShellViewModel(Action onLogout) =>
            ActivatorUtilities.CreateInstance<ShellViewModel>(services, onLogout);
    }

    public class ItemsScreenViewModelFactory(IServiceProvider services) : IItemsScreenViewModelFactory
    {
        public ItemsScreenViewModel CreateItemsScreenViewModel() =>
            ActivatorUtilities.CreateInstance<ItemsScreenViewModel>(services);
    }

    public class OpenTablesScreenViewModelFactory(IServiceProvider services) : IOpenTablesScreenViewModelFactory
    {
        public OpenTablesScreenViewModel CreateOpenTablesScreenViewModel() =>
            ActivatorUtilities.CreateInstance<OpenTablesScreenViewModel>(services);
    }

    public class OpenTableDetailsScreenViewModelFactory(IServiceProvider services) : IOpenTableDetailsScreenViewModelFactory
    {
        public OpenTablesDetailsScreenViewModel CreateOpenTablesDetailsScreenViewModel(int tableId, string tableName, int tableWaiterId) =>
            ActivatorUtilities.CreateInstance<OpenTablesDetailsScreenViewModel>(services, tableId, tableName, tableWaiterId);
    }

    public class OrdersScreenViewModelFactory(IServiceProvider services) : IOrdersScreenViewModelFactory
    {
        public OrdersScreenViewModel CreateOrdersScreenViewModel() =>
            ActivatorUtilities.CreateInstance<OrdersScreenViewModel>(services);
    }

    public class OrderDetailsScreenViewModelFactory(IServiceProvider services) : IOrderDetailsScreenViewModelFactory
    {
        public OrderDetailsScreenViewModel CreateOrderDetailsScreenViewModel(int racunId) =>
            ActivatorUtilities.CreateInstance<OrderDetailsScreenViewModel>(services, racunId);
    }

    public class TotalScreenViewModelFactory(IServiceProvider services) : ITotalScreenViewModelFactory
    {
        public TotalScreenViewModel CreateTotalScreenViewModel() =>
            ActivatorUtilities.CreateInstance<TotalScreenViewModel>(services);
    }

    public class SettingsScreenViewModelFactory(IServiceProvider services) : ISettingsScreenViewModelFactory
    {
        public SettingsScreenViewModel CreateSettingsScreenViewModel() =>
            ActivatorUtilities.CreateInstance<SettingsScreenViewModel>(services);
    }

    public class RegisterHwIdViewModelFactory(IServiceProvider services) : IRegisterHwIdViewModelFactory
    {
        public RegisterHwIdViewModel CreateRegisterHwIdViewModel(Action onRegistrationSuccess) =>
            ActivatorUtilities.CreateInstance<RegisterHwIdViewModel>(services, onRegistrationSuccess);
    }
}
