using PregledArtikala.Application.ViewModels.Base;

namespace PregledArtikala.Application.Navigation
{
    /// <summary>
    /// Holds the screen shown inside the shell. Setting a new screen disposes the one it replaces,
    /// so that screen stops its timers and messenger registrations.
    /// </summary>
    public class NavigationStore
    {
        private ViewModelBase? _currentViewModel;

        public event Action? CurrentViewModelChanged;

        public ViewModelBase? CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                if (ReferenceEquals(_currentViewModel, value)) return;
                _currentViewModel?.Dispose();
                _currentViewModel = value;
                CurrentViewModelChanged?.Invoke();
            }
        }
    }
}
