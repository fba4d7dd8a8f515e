/*
 * Contract for saving local settings either piece by piece (language and currency, connection
 * strings, setup flag, main-server flag) or all together through SaveFullSetupAsync.
 */
namespace PregledArtikala.Application.Interfaces.SettingsService
{
    public interface IGeneralSettingsLocalSaveService
    {
        Task UpdateLanguageAndCurrencyAsync(string language, string currency);
        Task UpdateConnectionStringsAsync(string mainDb, string posSystemDb);
        Task SetSetupCompletedAsync(bool isCompleted);
        Task SaveIsMainServerAsync(bool isMainServer);
        Task SaveFullSetupAsync(string mainDb, string posSystemDb, string lang, string curr, string locationName, string pib, bool isMainServer, bool setupDone);
    }
}
