using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Entity.Models.POSSystem;
using Dapper;

namespace PregledArtikala.Data.Repositories.posSystemRepositories
{
    public class PosSystemOpenTablesDetailsRepository : IPosSystemOpenTablesDetailsRepository
    {
        private readonly IPosSystemConnectionFactory _posSystemConnectionFactory;

        public PosSystemOpenTablesDetailsRepository(IPosSystemConnectionFactory posSystemConnectionFactory)
        {
            _posSystemConnectionFactory = posSystemConnectionFactory;
        }

        /// <summary>
        /// Returns every line of the open order on one table, ordered by group then line id; voided
        /// lines are included and flagged by Stornirano.
        /// </summary>
        public async Task<IEnumerable<POSSystemOpenTableItemsDetail>> GetOpenTableItemsDetails(int tableId, CancellationToken ct)
        {
            using var connection = _posSystemConnectionFactory.Create();

            return await connection.QueryAsync<POSSystemOpenTableItemsDetail>(
                new CommandDefinition("""
                        SELECT
                            TP.StavkaID,
                            TP.ArtikalID,
                            TP.PorudzbinaID,
                            TP.DatumNarudzbine,
                            COALESCE(A.NazivArtikla, TP.ModifikatorSlobodan, '') AS NazivArtikla,
                            TP.Kolicina,
                            TP.Cena,
                            TP.Stornirano,
                            TP.Grupa,
                            TP.Modifier,
                            ISNULL(TP.ModifikatorSlobodan, '') AS ModifikatorSlobodan,
                            U.UserName AS WaiterName,
                            TP.RazdvajanjeStavkaReferenceID
                        FROM dbo.tblTempPorudzbina TP
                        LEFT JOIN dbo.tblArtikli A ON TP.ArtikalID = A.ArtikalID
                        LEFT JOIN dbo.tblUsers U ON TP.UserID = U.UserID
                        WHERE TP.StoID = @TableId
                        ORDER BY TP.Grupa, TP.StavkaID
                    """,
                    new { TableId = tableId },
                    cancellationToken: ct
                )).ConfigureAwait(false);
        }
    }
}
