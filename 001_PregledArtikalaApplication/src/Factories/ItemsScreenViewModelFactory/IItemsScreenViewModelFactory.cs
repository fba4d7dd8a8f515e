/*
 * Contract for creating the items screen view model; the method takes no parameters.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.ItemsScreenViewModelFactory
{
    public interface IItemsScreenViewModelFactory
    {
        ItemsScreenViewModel CreateItemsScreenViewModel();
    }
}
