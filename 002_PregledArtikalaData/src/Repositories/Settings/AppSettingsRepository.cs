/*
 * Reads and writes the single settings row, the one with Id 1, in the main app database through
 * Dapper. Each call opens its own connection from the injected factory. GetAsync returns built-in
 * defaults when that row is absent. SaveAsync updates the row when it exists and inserts one
 * otherwise.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.Settings;
using PregledArtikala.Entity.DTO;

namespace PregledArtikala.Data.Repositories.Settings
{
    public class AppSettingsRepository : IAppSettingsRepository
    {
        private readonly IMainAppDbConnectionFactory _connectionFactory;

        public AppSettingsRepository(IMainAppDbConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public async Task<SettingsDTO> GetAsync()
        {
            using var connection = _connectionFactory.Create();

            var settings = await connection.QuerySingleOrDefaultAsync<SettingsDTO>(
                "SELECT Id, PrinterName, PaperWidthMm, FooterText, HeaderText, ItemsHeaderName\r\nFROM Settings\r\nWHERE Id = 1");

            // When no row has Id 1, this returns defaults: an empty printer name, 80 mm paper, and
            // fixed footer and header text. ItemsHeaderName keeps whatever value SettingsDTO gives
            // it by default.
            if (settings is null)
            {
                return new SettingsDTO
                {
                    PrinterName = string.Empty,
                    PaperWidthMm = 80,
                    FooterText = "Thank you!",
                    HeaderText = "TABLE CHARGE"
                };
            }

            return settings;
        }

        public async Task SaveAsync(SettingsDTO settings)
        {
            using var connection = _connectionFactory.Create();

            // Counts the rows with Id 1 to choose the statement. A count above zero runs the
            // UPDATE, and zero runs the INSERT.
            var updated = await connection.ExecuteScalarAsync<int>(
                  "SELECT COUNT(1) FROM Settings WHERE Id = 1");

            if (updated > 0)
            {
                await connection.ExecuteAsync(
                    "UPDATE Settings\r\nSET PrinterName = @PrinterName,\r\n    PaperWidthMm = @PaperWidthMm,\r\n    FooterText = @FooterText,\r\n    HeaderText = @HeaderText,\r\n    ItemsHeaderName = @ItemsHeaderName\r\nWHERE Id = 1",
                    settings);
            }
            else
            {
                // The INSERT names no Id column, so the row's Id is whatever the Settings table
                // assigns.
                await connection.ExecuteAsync(
                    "INSERT INTO Settings (PrinterName, PaperWidthMm, FooterText, HeaderText, ItemsHeaderName)\r\nVALUES (@PrinterName, @PaperWidthMm, @FooterText, @HeaderText, @ItemsHeaderName)",
                    settings);
            }
        }
    }
}
