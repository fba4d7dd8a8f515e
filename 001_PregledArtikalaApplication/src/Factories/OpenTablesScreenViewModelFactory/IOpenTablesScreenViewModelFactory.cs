/*
 * Contract for creating the open tables screen view model; the method takes no parameters.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.OpenTablesScreenViewModelFactory
{
    public interface IOpenTablesScreenViewModelFactory
    {
        OpenTablesScreenViewModel CreateOpenTablesScreenViewModel();
    }
}
