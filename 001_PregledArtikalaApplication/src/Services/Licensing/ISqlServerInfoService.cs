/*
 * Contract for asking a SQL Server, through a connection string, for its machine name; the result
 * may be null.
 */
namespace PregledArtikala.Application.Services.Licensing
{
    public interface ISqlServerInfoService
    {
        Task<string?> GetSqlMachineNameAsync(string connectionString);
    }
}
