using CommunityToolkit.Mvvm.ComponentModel;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Host.Services
{
    /// <summary>
    /// The signed-in waiter. Level 1 is the admin level.
    /// </summary>
    public class UserSessionService : ObservableObject, IUserSessionService
    {
        private POSSystemWaiters? _currentUser;

        public POSSystemWaiters? CurrentUser
        {
            get => _currentUser;
            set
            {
                if (!SetProperty(ref _currentUser, value)) return;
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(IsLoggedIn));
                OnPropertyChanged(nameof(IsAdmin));
            }
        }

        public string DisplayName => _currentUser?.Username ?? string.Empty;
        public bool IsLoggedIn => _currentUser != null;
        public bool IsAdmin => _currentUser?.Level == 1;
    }
}
