/*
 * Brings the external POS database up to the shape this program needs. It adds the nullable int
 * column RazdvajanjeStavkaReferenceID to tblTempPorudzbina, but only when sys.columns shows the
 * column is missing, so repeated runs change nothing.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Interfaces.Initialization;

namespace PregledArtikala.Data.Services.Initialization;

public class PosSystemMigrationService : IPosSystemMigrationService
{
    private readonly IPosSystemConnectionFactory _connectionFactory;

    public PosSystemMigrationService(
        IPosSystemConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    public async Task ApplyMigrationsAsync(string? connectionStringOverride = null, CancellationToken ct = default)
    {
        // The override, when given, is handed to the factory; Dapper opens a closed connection
        // itself for the command.
        using var conn = _connectionFactory.Create(connectionStringOverride);

        await conn.ExecuteAsync(new CommandDefinition(@"
            IF NOT EXISTS (
                SELECT 1 FROM sys.columns
                WHERE object_id = OBJECT_ID('tblTempPorudzbina')
                AND name = 'RazdvajanjeStavkaReferenceID'
            )
            ALTER TABLE tblTempPorudzbina ADD RazdvajanjeStavkaReferenceID int", cancellationToken: ct));
    }
}
