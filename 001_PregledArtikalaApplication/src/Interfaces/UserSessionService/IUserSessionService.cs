/*
 * Contract for the waiter session: a settable CurrentUser, read-only display name, login and admin
 * flags, and property-change notifications.
 */
using PregledArtikala.Entity.Models.POSSystem;
using System.ComponentModel;

namespace PregledArtikala.Application.Interfaces.UserSessionService
{
    public interface IUserSessionService : INotifyPropertyChanged
    {
        POSSystemWaiters? CurrentUser { get; set; }

        string DisplayName { get; }
        bool IsLoggedIn { get; }
        bool IsAdmin { get; }
    }
}
