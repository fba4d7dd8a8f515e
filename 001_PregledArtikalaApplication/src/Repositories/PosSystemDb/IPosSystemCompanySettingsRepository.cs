/*
 * Contract that reads the owner's location name, PIB and printer name; the whole tuple may be
 * null.
 */
namespace PregledArtikala.Application.Repositories.PosSystemDb
{
    public interface IPosSystemCompanySettingsRepository
    {
        Task<(string LocationName, string PIB, string PrinterName)?> GetOwnerInfoAsync();
    }
}
