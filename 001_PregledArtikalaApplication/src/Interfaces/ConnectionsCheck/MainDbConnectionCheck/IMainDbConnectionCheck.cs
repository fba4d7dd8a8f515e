/*
 * Contract for checking the main app database connection, returning a success flag and the
 * database name it reached.
 */
namespace PregledArtikala.Application.Interfaces.ConnectionsCheck.MainDbConnectionCheck
{
    public interface IMainDbConnectionCheck
    {
        Task<(bool ok, string dbName)> GetCurrentDatabaseNameAsync(string? connectionStringOverride = null);
    }
}
