/*
 * Contract for creating the orders screen view model; the method takes no parameters.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.OrdersScreenViewModelFactory
{
    public interface IOrdersScreenViewModelFactory
    {
        OrdersScreenViewModel CreateOrdersScreenViewModel();
    }
}
