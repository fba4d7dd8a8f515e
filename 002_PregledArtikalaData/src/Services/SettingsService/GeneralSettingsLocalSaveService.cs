/*
 * Keeps the in-memory connection and application settings and a per-user appsettings.json file in
 * step. Each public method first assigns the new values on the shared IDatabaseConnectionSettings
 * instance and then calls UpdateJsonFileAsync. That helper reads the whole file, lets a callback
 * change one or more sections, and writes the file back indented. The first write seeds the file
 * from the appsettings.json shipped next to the executable. Because memory is updated before the
 * file, a failed write leaves the running settings already changed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.SettingsService;

namespace PregledArtikala.Data.Services.SettingsService;

public class GeneralSettingsLocalSaveService : IGeneralSettingsLocalSaveService
{
    private readonly IDatabaseConnectionSettings _dbSettings;
    /// <summary>
    /// The settings folder sits under the user's local application data folder, so each Windows
    /// user gets a separate copy of the file.
    /// </summary>
    private readonly string _appDataFolder;
    private readonly string _jsonPath;

    /// <summary>
    /// Exposes the full path of the per-user settings file.
    /// </summary>
    public string SettingsFilePath => _jsonPath;

    public GeneralSettingsLocalSaveService(IDatabaseConnectionSettings dbSettings)
    {
        _dbSettings = dbSettings;

        _appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BravaRix");
        _jsonPath = Path.Combine(_appDataFolder, "appsettings.json");
    }

    public async Task UpdateLanguageAndCurrencyAsync(string language, string currency)
    {
        _dbSettings.Language = language;
        _dbSettings.Currency = currency;

        await UpdateJsonFileAsync(config =>
        {
            // Fetching the existing section and changing it keeps any other keys in it. The
            // assignment back is needed when the section was missing, or was not an object and had
            // to be replaced by a new one.
            var section = config["LanguageAndCurrencySettings"] as JObject ?? new JObject();
            section["Language"] = language;
            section["Currency"] = currency;
            config["LanguageAndCurrencySettings"] = section;
        });
    }

    public async Task UpdateConnectionStringsAsync(string mainDb, string posSystemDb)
    {
        _dbSettings.MainAppDbConnectionString = mainDb;
        _dbSettings.POSSystemDbConnectionString = posSystemDb;

        await UpdateJsonFileAsync(config =>
        {
            var section = config["ConnectionStrings"] as JObject ?? new JObject();
            section["MainAppDb"] = mainDb;
            section["POSSystemDb"] = posSystemDb;
            config["ConnectionStrings"] = section;
        });
    }

    public async Task SetSetupCompletedAsync(bool isCompleted)
    {
        _dbSettings.SetupCompleted = isCompleted;

        await UpdateJsonFileAsync(config =>
        {
            var section = config["ApplicationSettings"] as JObject ?? new JObject();
            section["SetupCompleted"] = isCompleted;
            config["ApplicationSettings"] = section;
        });
    }

    /// <summary>
    /// Writes every setup value in one read and write of the file instead of chaining the
    /// single-section methods; the pib parameter is stored under the key TaxId.
    /// </summary>
    public async Task SaveFullSetupAsync(
        string mainDb,
        string posSystemDb,
        string lang,
        string curr,
        string locationName,
        string pib,
        bool isMainServer,
        bool setupDone)
    {
        _dbSettings.MainAppDbConnectionString = mainDb;
        _dbSettings.POSSystemDbConnectionString = posSystemDb;
        _dbSettings.Language = lang;
        _dbSettings.Currency = curr;
        _dbSettings.LocationName = locationName;
        _dbSettings.TaxId = pib;
        _dbSettings.IsMainServer = isMainServer;
        _dbSettings.SetupCompleted = setupDone;

        await UpdateJsonFileAsync(config =>
        {
            var conn = config["ConnectionStrings"] as JObject ?? new JObject();
            conn["MainAppDb"] = mainDb;
            conn["POSSystemDb"] = posSystemDb;
            config["ConnectionStrings"] = conn;

            var lc = config["LanguageAndCurrencySettings"] as JObject ?? new JObject();
            lc["Language"] = lang;
            lc["Currency"] = curr;
            config["LanguageAndCurrencySettings"] = lc;

            var app = config["ApplicationSettings"] as JObject ?? new JObject();
            app["SetupCompleted"] = setupDone;
            app["LocationName"] = locationName;
            app["TaxId"] = pib;
            app["IsMainServer"] = isMainServer;
            config["ApplicationSettings"] = app;
        });
    }

    private async Task UpdateJsonFileAsync(Action<JObject> updateAction)
    {
        // The shipped file is copied only when the per-user file does not exist yet, so later
        // writes never overwrite the user's copy with the defaults.
        if (!File.Exists(_jsonPath))
        {
            Directory.CreateDirectory(_appDataFolder);

            string basePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            if (File.Exists(basePath))
            {
                File.Copy(basePath, _jsonPath);
            }
        }

        // The file is read, changed and written in full each time, so keys the callbacks do not
        // touch survive, but concurrent calls are not coordinated with each other.
        var jsonText = await File.ReadAllTextAsync(_jsonPath);
        var jsonObj = JObject.Parse(jsonText);

        updateAction(jsonObj);

        var updatedJson = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
        await File.WriteAllTextAsync(_jsonPath, updatedJson);
    }
    /// <summary>
    /// Updates only IsMainServer in the ApplicationSettings section and leaves SetupCompleted,
    /// LocationName and TaxId as they are.
    /// </summary>
    public async Task SaveIsMainServerAsync(bool isMainServer)
    {
        _dbSettings.IsMainServer = isMainServer;

        await UpdateJsonFileAsync(config =>
        {
            var section = config["ApplicationSettings"] as JObject ?? new JObject();
            section["IsMainServer"] = isMainServer;
            config["ApplicationSettings"] = section;
        });
    }

}
