using PregledArtikala.Application.Services.Licensing;

namespace PregledArtikala.Host.Services
{
    /// <summary>
    /// Starts in trial mode; only a successful licence activation calls SetTrialStatus(false).
    /// </summary>
    public class AppSession : IAppSession
    {
        public bool IsTrialMode { get; private set; } = true;

        public void SetTrialStatus(bool isTrial) => IsTrialMode = isTrial;
    }
}
