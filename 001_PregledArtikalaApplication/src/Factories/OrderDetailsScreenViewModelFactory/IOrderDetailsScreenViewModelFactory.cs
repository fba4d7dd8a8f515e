/*
 * Contract for building the order details view model for the order whose racunId is passed in.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.OrderDetailsScreenViewModelFactory
{
    public interface IOrderDetailsScreenViewModelFactory
    {
        OrderDetailsScreenViewModel CreateOrderDetailsScreenViewModel(int racunId);
    }
}
