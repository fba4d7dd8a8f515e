/*
 * Licensing contract keyed by hardware id. It checks a license or reads its state from the
 * location, PIB and main-server flag, and can also verify that state online. It starts a free
 * trial of a given duration, reads local license info, and activates with a license key.
 */
using PregledArtikala.Entity.Models.LicenceModels;

namespace PregledArtikala.Application.Services.Licensing
{
    public interface ILicenseService
    {
        Task<bool> CheckLicenseAsync(string hardwareId, string location, string pib, bool isMainServer);

        Task<LicenseState> GetLicenseStateAsync(
           string hardwareId,
           string location,
           string pib,
           bool isMainServer);

        Task<LicenseState> VerifyLicenseOnlineAsync(
           string hardwareId,
           string location,
           string pib,
           bool isMainServer);

        Task StartFreeTrialAsync(string hardwareId, TimeSpan duration);

        Task<LicenseInfo> GetLocalLicenseInfoAsync();

        Task<LicenseState> ActivateWithKeyAsync(string licenseKey, string hardwareId);
    }
}
