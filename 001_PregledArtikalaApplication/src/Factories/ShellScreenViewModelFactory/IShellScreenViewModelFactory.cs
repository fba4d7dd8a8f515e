/*
 * Contract for building the ShellViewModel, given a callback to invoke when the user logs out.
 */
using PregledArtikala.Application.ViewModels.Base;

namespace PregledArtikala.Application.Factories.ShellScreenViewModelFactory
{
    public interface IShellScreenViewModelFactory
    {
        ShellViewModel CreateShellViewModel(Action onLogout);
    }
}
