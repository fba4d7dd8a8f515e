/*
 * Contract for asking the POS system database which database a connection reaches, returning a
 * success flag with the name.
 */
namespace PregledArtikala.Application.ConnectionsCheck.POSSystemConnectionCheck
{
    public interface IPosSystemConnectionCheck
    {
        Task<(bool ok, string dbName)> GetCurrentDatabaseNameAsync(string? connectionStringOverride = null);
    }
}
