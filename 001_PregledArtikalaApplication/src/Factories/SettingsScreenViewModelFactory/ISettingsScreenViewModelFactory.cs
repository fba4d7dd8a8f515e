/*
 * Contract for creating the settings screen view model; the method takes no parameters.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.SettingsScreenViewModelFactory
{
    public interface ISettingsScreenViewModelFactory
    {
        SettingsScreenViewModel CreateSettingsScreenViewModel();
    }
}
