namespace PregledArtikala.Application.Interfaces
{
    /// <summary>
    /// Service defined in Application layer to allow ViewModels (Application) 
    /// to request alerts without referencing UI components.
    /// </summary>
    public interface IAlertService
    {
        void ShowFatalErrorAndTerminate(string message);

        void ShowAlert(string message);

        void ShowInformation(string message);
    }
}
