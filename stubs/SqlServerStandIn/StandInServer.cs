// Stand-in for SQL Server: the listener and the databases (one SQLite file each).
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class StandInServer : IDisposable
{
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _cts = new();
    internal Databases Databases { get; }
    public int Port { get; }

    private StandInServer(TcpListener listener, Databases databases)
    {
        _listener = listener;
        Databases = databases;
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Starts listening on 127.0.0.1:port (0 picks a free port). When tillDatabase is named and
    /// its file does not exist, it is created and till.sql (next to this program) is run in it.
    /// </summary>
    public static StandInServer Start(int port, string dataFolder, string? tillDatabase = null)
    {
        var databases = new Databases(dataFolder);
        if (tillDatabase != null && !databases.Exists(tillDatabase))
        {
            databases.Create(tillDatabase);
            var script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "till.sql"));
            new Session(databases, tillDatabase).Execute(script, new Dictionary<string, object?>(), false, new TokenWriter());
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        var server = new StandInServer(listener, databases);
        _ = server.AcceptLoopAsync();
        return server;
    }

    private async Task AcceptLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_cts.Token); }
            catch (Exception) { return; }
            _ = Task.Run(() => new Session(Databases, "master").Serve(client));
        }
    }

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
        Databases.Dispose();
    }
}

/// <summary>
/// The databases: one SQLite file per name in the data folder; master always exists. One lock
/// serialises all statements, so connections never meet a busy file.
/// </summary>
internal sealed class Databases : IDisposable
{
    private readonly string _folder;
    private readonly Dictionary<string, SqliteConnection> _open = new(StringComparer.OrdinalIgnoreCase);
    public object Gate { get; } = new();

    public Databases(string folder)
    {
        _folder = folder;
        Directory.CreateDirectory(folder);
        if (!Exists("master")) Create("master");
    }

    public IEnumerable<string> Names() =>
        Directory.GetFiles(_folder, "*.sqlite").Select(f => Path.GetFileNameWithoutExtension(f)!);

    public bool Exists(string name) => Names().Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));

    public void Create(string name)
    {
        if (Exists(name)) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
        File.WriteAllBytes(Path.Combine(_folder, name + ".sqlite"), []);
    }

    public SqliteConnection Open(string name)
    {
        lock (_open)
        {
            if (_open.TryGetValue(name, out var existing)) return existing;
            var canonical = Names().First(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            var conn = new SqliteConnection($"Data Source={Path.Combine(_folder, canonical + ".sqlite")};Pooling=False");
            conn.Open();
            conn.CreateFunction("len", (string? s) => s?.TrimEnd(' ').Length);
            conn.CreateFunction("tsql_right", (string? s, int n) => s == null ? null : s.Length <= n ? s : s[^n..]);
            conn.CreateFunction("tsql_left", (string? s, int n) => s == null ? null : s.Length <= n ? s : s[..n]);
            conn.CreateFunction("patindex", (string pattern, string? s) => PatIndex(pattern, s));
            _open[name] = conn;
            return conn;
        }
    }

    /// <summary>PATINDEX: the 1-based start of a LIKE pattern in s, 0 when absent.</summary>
    private static int? PatIndex(string pattern, string? s)
    {
        if (s == null) return null;
        bool anyStart = pattern.StartsWith('%'), anyEnd = pattern.EndsWith('%');
        var body = Regex.Replace(pattern.Trim('%'), @"\[[^\]]*\]|%|_|[^\[%_]+", m =>
            m.Value == "%" ? ".*" : m.Value == "_" ? "." : m.Value.StartsWith('[') ? m.Value : Regex.Escape(m.Value));
        var match = Regex.Match(s, (anyStart ? "" : "^") + body + (anyEnd ? "" : "$"), RegexOptions.IgnoreCase);
        return match.Success ? match.Index + 1 : 0;
    }

    public void Dispose()
    {
        lock (_open)
        {
            foreach (var conn in _open.Values) conn.Dispose();
            _open.Clear();
        }
    }
}

/// <summary>An error that goes back to the client as a TDS ERROR token.</summary>
internal sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}
