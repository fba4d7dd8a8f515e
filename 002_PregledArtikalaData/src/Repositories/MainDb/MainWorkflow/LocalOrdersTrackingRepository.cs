/*
 * Keeps one print flag per receipt number in OrdersTrackings: one method reads whether a receipt
 * may still be printed, and the other records it as printed.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;

namespace PregledArtikala.Data.Repositories.MainDb.MainWorkflow;

public class LocalOrdersTrackingRepository: ILocalOrdersTrackingRepository
{
    private readonly IMainAppDbConnectionFactory _mainAppDbConnectionFactory;

    public LocalOrdersTrackingRepository(IMainAppDbConnectionFactory mainAppDbConnectionFactory)
    {
        _mainAppDbConnectionFactory = mainAppDbConnectionFactory;
    }

    public async Task<bool> CanOrderBePrinted(int racunId, CancellationToken ct)
    {
        var query = @"
                      SELECT IsPrinted from OrdersTrackings
                      WHERE OrderNumber = @racunId";
        using var connection = _mainAppDbConnectionFactory.Create();
        
        // No row for the number makes ExecuteScalar return null, which the nullable int keeps
        // apart from a stored 0.
        var result = await connection.ExecuteScalarAsync<int?>(
            new CommandDefinition(query, new {racunId}, cancellationToken: ct));

        // Null and 0 both return true; only a stored 1 returns false.
        return !(result == 1); //checking is it already printed
    }
    
    public async Task PrintOrderAndChangeStatus(int racunId, CancellationToken ct)
    {
        // No existence check is made here; the row written with IsPrinted = 1 is what makes
        // CanOrderBePrinted return false for this number afterwards.
        var query = @"
                      INSERT into OrdersTrackings (OrderNumber, DatePrinted, IsPrinted)
                      VALUES (@racunId ,GETDATE(), 1)  ";

        using var connection = _mainAppDbConnectionFactory.Create();

        await connection.ExecuteAsync(
            new CommandDefinition(query, new {racunId}, cancellationToken: ct))
            .ConfigureAwait(false);
    }
}
