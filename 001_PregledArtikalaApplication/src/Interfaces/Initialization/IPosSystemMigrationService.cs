/*
 * Contract for applying migrations to the POS system database, with an optional connection string
 * override.
 */
namespace PregledArtikala.Application.Interfaces.Initialization
{
    public interface IPosSystemMigrationService
    {
        Task ApplyMigrationsAsync(string? connectionStringOverride = null, CancellationToken ct = default);
    }
}
