/*
 * Looks up a user in the main database's LocalWaiters table by password alone and maps the row
 * onto POSSystemWaiters.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Entity.Models.POSSystem;
using System.Data;

namespace PregledArtikala.Data.Repositories.MainDb.MainWorkflow
{
    public class LocalUsersRepository: ILocalUsersRepository
    {
        private readonly IMainAppDbConnectionFactory _connectionFactory;

        public LocalUsersRepository(IMainAppDbConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        #region Check User By Password 
        /// <summary>
        /// Returns null when no row matches. QuerySingleOrDefaultAsync throws if more than one row
        /// has this password.
        /// </summary>
        public async Task<POSSystemWaiters?> GetUserByPasswordAsync(string password)
        {
            using IDbConnection connection = _connectionFactory.Create();
            var sql = @"
                SELECT UserId, Username, Password, Level
                FROM LocalWaiters
                WHERE Password = @Password
                ";

            // The password is passed as a parameter, not concatenated into the SQL text.
            return await connection.QuerySingleOrDefaultAsync<POSSystemWaiters>(sql, new { Password = password }).ConfigureAwait(false);
        }
        #endregion
    }
}
