/*
 * Contract holding whether the app session runs in trial mode, settable through SetTrialStatus.
 */
namespace PregledArtikala.Application.Services.Licensing
{
    public interface IAppSession
    {
        bool IsTrialMode { get; }
        void SetTrialStatus(bool isTrial);
    }
}
