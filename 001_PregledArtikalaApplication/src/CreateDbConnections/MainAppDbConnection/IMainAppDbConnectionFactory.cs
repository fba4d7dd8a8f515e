using System.Data;

namespace PregledArtikala.Application.CreateDbConnections.MainAppDbConnection
{
    /// <summary>
    /// Factory for creating open, ready-to-use database connections.
    /// </summary>
    public interface IMainAppDbConnectionFactory
    {
        /// <summary>
        /// IDbConnection is IDisposable, so the caller owns each returned connection and must
        /// dispose it.
        /// </summary>
        IDbConnection Create(string? connectionStringOverride = null);
    }
}
