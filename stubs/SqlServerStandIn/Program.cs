// Stand-in for SQL Server (not the real server): listens on a loopback port, speaks the part of
// TDS 7.4 that Microsoft.Data.SqlClient uses with Encrypt=False, and runs each statement on
// SQLite, one file per database. Usage: SqlServerStandIn <port> <dataFolder> [tillDatabase]
using SqlServerStandIn;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: SqlServerStandIn <port> <dataFolder> [tillDatabase]");
    return 2;
}

using var server = StandInServer.Start(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null);
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}, data in {Path.GetFullPath(args[1])}");
await Task.Delay(Timeout.Infinite);
return 0;
