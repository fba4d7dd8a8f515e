using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Repositories.PosSystemDb;
using Dapper;
using PregledArtikala.Entity.Models.POSSystem;

namespace PregledArtikala.Data.Repositories.posSystemRepositories
{
    public class POSSystemWaitersRepository : IPosSystemWaitersRepository
    {
        private readonly IPosSystemConnectionFactory _posSystemConnectionFactory;

        public POSSystemWaitersRepository(IPosSystemConnectionFactory posSystemConnectionFactory)
        {
            _posSystemConnectionFactory = posSystemConnectionFactory;
        }

        /// <summary>
        /// Incremental read of users with id above lastWaiterId, ascending; users edited after
        /// being read are not returned again since the filter is by id only.
        /// </summary>
        public async Task<IEnumerable<POSSystemWaiters>> GetPOSSystemWaitersAsync(int lastWaiterId, CancellationToken ct)
        {
            const string sql = """
            SELECT
                UserID,
                UserName AS Username,
                Sifra as Password,
                Level as Level 
            FROM tblUsers WITH (NOLOCK)
            WHERE UserID > @LastWaiterId
            ORDER BY UserID ASC
            """;

            using var connection = _posSystemConnectionFactory.Create();

            return await connection.QueryAsync<POSSystemWaiters>(
                new CommandDefinition(sql, new { LastWaiterId = lastWaiterId }, cancellationToken: ct))
                .ConfigureAwait(false);
        }
    }
}
