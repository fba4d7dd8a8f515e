/*
 * Contract that hands out IDbConnection objects for the POS system database, optionally from a
 * given connection string.
 */
using System.Data;

namespace PregledArtikala.Application.CreateDbConnections.posSystemDbConnection
{
    public interface IPosSystemConnectionFactory
    {
        IDbConnection Create(string connectionString = null);
    }
}
