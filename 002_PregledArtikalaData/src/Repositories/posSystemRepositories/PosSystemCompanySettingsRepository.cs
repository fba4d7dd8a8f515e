using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Repositories.PosSystemDb;
using Dapper;

namespace PregledArtikala.Data.Repositories.posSystemRepositories
{
    public class PosSystemCompanySettingsRepository : IPosSystemCompanySettingsRepository
    {
        private readonly IPosSystemConnectionFactory _connectionFactory;

        public PosSystemCompanySettingsRepository(IPosSystemConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }


        /// <summary>
        /// Returns one row built from the key/value settings table: each MAX(CASE ...) picks the
        /// value for one setting name, so a missing setting comes back as NULL rather than dropping
        /// the row.
        /// </summary>
        public async Task<(string LocationName, string PIB, string PrinterName)?> GetOwnerInfoAsync()
        {
            try
            {
                using var connection = _connectionFactory.Create();

                const string sql = @"
        SELECT 
            MAX(CASE WHEN Podesavanje = 'PoslovnaJedinica' THEN Vrednost END) as LocationName,
            MAX(CASE WHEN Podesavanje = 'PIB' THEN Vrednost END) as PIB,
            MAX(CASE WHEN Podesavanje = 'SankPrinter' THEN Vrednost END) as PrinterName
        FROM tblPodesavanja
        WHERE Podesavanje IN ('PoslovnaJedinica', 'PIB', 'SankPrinter')";

                var result = await connection.QueryFirstOrDefaultAsync(sql);

                // An aggregate without GROUP BY always yields a row, so this throws only if the
                // query returns nothing at all; any failure, this one included, is rewrapped by
                // the catch below.
                if (result == null)
                    throw new InvalidOperationException("Company settings not found in eBar database.");

                string locationName = (string)result.LocationName;
                string pib = (string)result.PIB;
                string printerName = (string)result.PrinterName;

                // Blank or NULL settings fall back to fixed defaults, so callers always get
                // non-empty strings.
                return (
                    LocationName: string.IsNullOrWhiteSpace(locationName) ? "BravaRix_Default_Location" : locationName,
                    PIB: string.IsNullOrWhiteSpace(pib) ? "000000000" : pib,
                    PrinterName: string.IsNullOrWhiteSpace(printerName) ? "Generic / Text Only" : printerName
                );
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to read company information from eBar database.", ex);
            }
        }

    }
}
