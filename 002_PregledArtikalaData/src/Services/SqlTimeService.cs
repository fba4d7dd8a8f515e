/*
 * Reads the current time from the main database server rather than from the local clock. GetUtcNow
 * asks for GETUTCDATE and returns that instant converted to the time zone with the id Central
 * European Standard Time.
 */
using Dapper;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.Interfaces;

namespace PregledArtikala.Data.Services;

public class SqlTimeService : ITimeService
{
    private readonly IMainAppDbConnectionFactory _connectionFactory;
    private readonly TimeZoneInfo _belgradeTimeZone;

    public SqlTimeService(IMainAppDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
        // FindSystemTimeZoneById throws if the id is unknown on this system, which makes the
        // constructor fail.
        _belgradeTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time");
    }

    public async Task<DateTime> GetUtcNow()
    {
        string sql = @"SELECT GETUTCDATE()";
        using var connection = _connectionFactory.Create(null);
        var dbUtcTime = await connection.QuerySingleAsync<DateTime>(sql);
        // The result is local time for that zone, not UTC; for example, 10:00 UTC in summer comes
        // back as 12:00.
        return TimeZoneInfo.ConvertTimeFromUtc(dbUtcTime, _belgradeTimeZone);
    }
}
