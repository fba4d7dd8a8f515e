using Newtonsoft.Json.Linq;
using PregledArtikala.Application.Interfaces;

namespace PregledArtikala.Host.Services
{
    /// <summary>
    /// The settings of appsettings.json, in the sections that GeneralSettingsLocalSaveService
    /// writes.
    /// </summary>
    public class DatabaseConnectionSettings : IDatabaseConnectionSettings
    {
        public string LocationName { get; set; } = string.Empty;
        public string TaxId { get; set; } = string.Empty;
        public string MainAppDbConnectionString { get; set; } = string.Empty;
        public string POSSystemDbConnectionString { get; set; } = string.Empty;
        public bool SetupCompleted { get; set; }
        public bool IsMainServer { get; set; }
        public string Language { get; set; } = "en-US";
        public string Currency { get; set; } = "EUR";
        public int ConnectionCheckTimeoutSeconds { get; set; } = 10;
        public string ReceiptsFolder { get; set; } = "Receipts";

        public static DatabaseConnectionSettings Load(string jsonPath)
        {
            var json = JObject.Parse(File.ReadAllText(jsonPath));
            var settings = new DatabaseConnectionSettings();
            settings.MainAppDbConnectionString = (string?)json["ConnectionStrings"]?["MainAppDb"] ?? string.Empty;
            settings.POSSystemDbConnectionString = (string?)json["ConnectionStrings"]?["POSSystemDb"] ?? string.Empty;
            settings.Language = (string?)json["LanguageAndCurrencySettings"]?["Language"] ?? settings.Language;
            settings.Currency = (string?)json["LanguageAndCurrencySettings"]?["Currency"] ?? settings.Currency;
            var app = json["ApplicationSettings"];
            settings.SetupCompleted = (bool?)app?["SetupCompleted"] ?? false;
            settings.LocationName = (string?)app?["LocationName"] ?? string.Empty;
            settings.TaxId = (string?)app?["TaxId"] ?? string.Empty;
            settings.IsMainServer = (bool?)app?["IsMainServer"] ?? false;
            settings.ConnectionCheckTimeoutSeconds = (int?)app?["ConnectionCheckTimeoutSeconds"] ?? settings.ConnectionCheckTimeoutSeconds;
            settings.ReceiptsFolder = (string?)app?["ReceiptsFolder"] ?? settings.ReceiptsFolder;
            return settings;
        }
    }
}
