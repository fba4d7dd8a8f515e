/*
 * Contract for building the hardware-id registration view model, given a callback to run when
 * registration succeeds.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.RegisterHwIdViewModelFactory
{
    public interface IRegisterHwIdViewModelFactory
    {
        RegisterHwIdViewModel CreateRegisterHwIdViewModel(Action onRegistrationSuccess);
    }
}
