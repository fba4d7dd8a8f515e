/*
 * Contract for building a LoginScreenViewModel, given a callback to run when login succeeds.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.HomeScreenViewModelFactory
{
    public interface ILoginScreenViewModelFactory
    {
        LoginScreenViewModel CreateLoginScreenViewModel(Action onLoginSuccess);
    }
}
