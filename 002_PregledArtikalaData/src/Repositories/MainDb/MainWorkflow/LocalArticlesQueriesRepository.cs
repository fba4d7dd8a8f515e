/*
 * Reads every row of LocalArticles as summary DTOs, ordered by article name, through one
 * short-lived connection.
 */
using System.Data;
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Entity.DTO;

namespace PregledArtikala.Data.Repositories.MainDb.MainWorkflow;

public class LocalArticlesQueriesRepository:ILocalArticlesQueriesRepository
{
    private readonly IMainAppDbConnectionFactory _connectionFactory;

    public LocalArticlesQueriesRepository(IMainAppDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }
    
    public async Task<IReadOnlyList<ArticleSummaryDTO>> GetAllArticlesAsync(CancellationToken ct)
    {
        using IDbConnection connection = _connectionFactory.Create();
        
        // The aliases Naziv and Cena rename ArticleName and Price1 to what Dapper maps by name
        // onto ArticleSummaryDTO; an empty table yields an empty list.
        var articles = await connection.QueryAsync<ArticleSummaryDTO>(
            new CommandDefinition(@"SELECT 
    ArticleId,
    ArticleName AS Naziv,
    Price1 AS Cena,
    LastSyncTime
FROM LocalArticles
ORDER BY ArticleName",
                cancellationToken: ct));
        
        return articles.AsList();
    }
}
