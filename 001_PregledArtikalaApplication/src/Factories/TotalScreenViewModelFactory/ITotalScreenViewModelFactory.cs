using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.TotalScreenViewModelFactory
{
    public interface ITotalScreenViewModelFactory
    {
        TotalScreenViewModel CreateTotalScreenViewModel();
    }
}
