/*
 * Contract to test whether local settings are empty and to seed them with a printer name.
 */
namespace PregledArtikala.Application.Repositories.MainDb
{
    public interface ILocalSettingsRepository
    {
        Task<bool> IsSettingsEmptyAsync();

        Task InitializeSettingsAsync(string printerName);
    }
}
