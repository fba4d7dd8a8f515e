/*
 * Contract for the app's stored configuration: connection strings for both databases, location
 * name, tax id, language, currency, and the setup-completed and main-server flags.
 */
namespace PregledArtikala.Application.Interfaces
{
    public interface IDatabaseConnectionSettings
    {
        string LocationName { get; set; }
        string TaxId { get; set; }
        string MainAppDbConnectionString { get; set; }
        string POSSystemDbConnectionString { get; set; }
        bool SetupCompleted { get; set; }
        bool IsMainServer { get; set; }
        string Language { get; set; }
        string Currency { get; set; }
        /// <summary>
        /// This is the only getter-only member, so callers can read the timeout but cannot change
        /// it through this interface.
        /// </summary>
        int ConnectionCheckTimeoutSeconds { get; }
    }
}
