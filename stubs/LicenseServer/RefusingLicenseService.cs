// Stand-in for the licence server (not the real service): there is no local licence, every
// activation is refused and every check answers "not licensed".
using PregledArtikala.Application.Services.Licensing;
using PregledArtikala.Entity.Models.LicenceModels;

namespace PregledArtikala.Host.Stubs
{
    public class RefusingLicenseService : ILicenseService
    {
        private const string Refused = "The licence server refused the key.";

        public Task<bool> CheckLicenseAsync(string hardwareId, string location, string pib, bool isMainServer) =>
            Task.FromResult(false);

        public Task<LicenseState> GetLicenseStateAsync(string hardwareId, string location, string pib, bool isMainServer) =>
            Task.FromResult(LicenseState.Rejected);

        public Task<LicenseState> VerifyLicenseOnlineAsync(string hardwareId, string location, string pib, bool isMainServer) =>
            Task.FromResult(LicenseState.Rejected);

        public Task StartFreeTrialAsync(string hardwareId, TimeSpan duration) =>
            Task.FromException(new InvalidOperationException("The licence server refused the trial."));

        public Task<LicenseInfo> GetLocalLicenseInfoAsync() => Task.FromResult<LicenseInfo>(null!);

        public Task<LicenseState> ActivateWithKeyAsync(string licenseKey, string hardwareId) =>
            Task.FromException<LicenseState>(new InvalidOperationException(Refused));
    }
}
