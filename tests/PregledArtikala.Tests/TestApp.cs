using System.Net;
using System.Net.Sockets;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.Initialization;
using PregledArtikala.Application.ViewModels;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Host;
using PregledArtikala.Host.Services;
using PregledArtikala.Host.Stubs;
using SqlServerStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PregledArtikala.Tests;

/// <summary>
/// The program as the start project joins it, against the SQL Server stand-in on a free loopback
/// port, with its user folders under a temporary folder and the test's own till rows.
/// </summary>
public sealed class TestApp : IDisposable, IAlertService
{
    /// <summary>
    /// Every table is emptied before its rows go in, so running this again restores the same state.
    /// GETDATE rows are relative to the run time.
    /// </summary>
    public const string TillRows = """
        DELETE FROM tblArtikli; DELETE FROM tblUsers; DELETE FROM tblRacuni; DELETE FROM tblRacunDetalji;
        DELETE FROM tblSto; DELETE FROM tblTempPorudzbina; DELETE FROM tblPodesavanja;
        INSERT INTO tblArtikli VALUES (1, N'Espresso', 150, 1), (2, N'Cappuccino', 200, 1), (3, N'Tonic', 250, 1), (4, N'Free note', 0, 1), (5, N'Deposit', 100, 0);
        INSERT INTO tblUsers VALUES (1, N'Ana', N'Ana A', N'1111', 1), (2, N'Marko', N'Marko M', N'2222', 2), (3, N'Ivan', N'Ivan I', N'3333', 2);
        INSERT INTO tblRacuni VALUES (1, GETDATE(), 501, 2, 1, 0), (2, DATEADD(DAY, -10, GETDATE()), 502, 2, 1, 0), (3, GETDATE(), 503, 2, 14, 0);
        INSERT INTO tblRacunDetalji VALUES (1, 1, 1, 2, 150, 0), (2, 1, 2, 1, 200, 0);
        INSERT INTO tblSto VALUES (1, 1, N'T10'), (2, 1, N'T2'), (3, 1, N'T3');
        INSERT INTO tblTempPorudzbina (StavkaID, StoID, ArtikalID, PorudzbinaID, UserID, DatumNarudzbine, Kolicina, Cena, Stornirano, Grupa) VALUES
            (1, 1, 1, 10, 1, GETDATE(), 1, 150, 0, 1), (2, 2, 1, 11, 2, GETDATE(), 2, 150, 0, 1),
            (3, 2, 2, 11, 2, GETDATE(), 1, 200, 0, 2), (4, 2, 3, 11, 2, GETDATE(), 1, 250, 1, 2);
        INSERT INTO tblPodesavanja VALUES (N'PoslovnaJedinica', N'Test Bar'), (N'PIB', N'111'), (N'SankPrinter', N'TestPrinter');
        """;

    public string Root { get; } = Directory.CreateTempSubdirectory("pregled-tests-").FullName;
    public StandInServer Server { get; }
    public DatabaseConnectionSettings Settings { get; }
    public ServiceProvider Services { get; }
    public UiDispatcher Ui { get; } = new();
    public List<string> Alerts { get; } = [];

    public TestApp()
    {
        // LocalApplicationData is XDG_DATA_HOME here; an absent folder reads as "".
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "user")).FullName);
        // ConnectionString reads the port back from Server.Port.
        Server = StandInServer.Start(0, Path.Combine(Root, "sql"), "TillDb");
        Settings = DatabaseConnectionSettings.Load(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        Settings.MainAppDbConnectionString = ConnectionString("PregledArtikalaDb");
        Settings.POSSystemDbConnectionString = ConnectionString("TillDb");
        // This is registered after AddPregledArtikala, so resolving IAlertService gets this
        // instance, since the last registration wins.
        Services = new ServiceCollection().AddPregledArtikala(Settings).AddSingleton<IAlertService>(this).BuildServiceProvider();
        Till(TillRows);
    }

    /// <summary>
    /// The port argument lets a test aim at some port other than the server's. Connect Timeout=5
    /// keeps a failed connect short.
    /// </summary>
    public string ConnectionString(string database, int? port = null) =>
        $"Server=127.0.0.1,{port ?? Server.Port};Database={database};User Id=sa;Password=test;Encrypt=False;Connect Timeout=5";

    /// <summary>
    /// The port is released before returning, so nothing listens on it; another process can still
    /// take it first.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Till(string sql) => Sql("TillDb", sql);

    public void Sql(string database, string sql)
    {
        using var connection = new SqlConnection(ConnectionString(database));
        connection.Execute(sql);
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public T OnUi<T>(Func<T> func) => Ui.Invoke(func);

    /// <summary>
    /// Returning 0 lets the Func overload run an action.
    /// </summary>
    public void OnUi(Action action) => Ui.Invoke(() => { action(); return 0; });

    /// <summary>
    /// The condition is always checked at least once. The timeout is thrown only after a check that
    /// fails past the deadline.
    /// </summary>
    public async Task Until(Func<bool> condition, int seconds = 20)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!OnUi(condition))
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The condition was not met in time.");
            await Task.Delay(50);
        }
    }

    public async Task InitializeDatabasesAsync()
    {
        await Get<IMainDbInitializer>().EnsureCreatedOrAttachedAsync(null, Path.Combine(CompositionRoot.AppDataFolder, "Database"));
        await Get<IPosSystemMigrationService>().ApplyMigrationsAsync();
    }

    /// <summary>The start: initializers, then the main screen after its first sync.</summary>
    public async Task<MainScreenViewModel> StartAsync()
    {
        await InitializeDatabasesAsync();
        var main = OnUi(() => Get<MainScreenViewModel>());
        await Until(() => main.DbName == "TillDb" && !main.IsBusy);
        return main;
    }

    public async Task<ShellViewModel> LoginAsync(MainScreenViewModel main, string password)
    {
        OnUi(() =>
        {
            // This throws if the root is not the login screen.
            var login = (LoginScreenViewModel)main.CurrentRootViewModel!;
            login.EnteredPassword = password;
            login.ConfirmLoginCommand.Execute(null);
        });
        await Until(() => main.CurrentRootViewModel is ShellViewModel);
        return (ShellViewModel)main.CurrentRootViewModel!;
    }

    public async Task<T> NavigateAsync<T>(ShellViewModel shell, Func<ShellViewModel, System.Windows.Input.ICommand> command) where T : ViewModelBase
    {
        OnUi(() => command(shell).Execute(null));
        await Until(() => shell.CurrentViewModel is T { IsBusy: false });
        return (T)shell.CurrentViewModel!;
    }

    /// <summary>The receipt files the printer stand-in wrote for a printer.</summary>
    public string[] Receipts(string printer)
    {
        var folder = Path.Combine(CompositionRoot.AppDataFolder, Settings.ReceiptsFolder, printer);
        // A printer with no folder yields an empty array. File order follows Directory.GetFiles.
        return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : [];
    }

    /// <summary>
    /// Alerts can arrive from other threads, so Alerted takes the same lock.
    /// </summary>
    public void ShowAlert(string message) { lock (Alerts) Alerts.Add(message); }

    public void ShowInformation(string message) => ShowAlert(message);

    /// <summary>
    /// No process is terminated, so the test keeps running and can check for the "FATAL: " entry.
    /// </summary>
    public void ShowFatalErrorAndTerminate(string message) => ShowAlert("FATAL: " + message);

    public bool Alerted(string message) { lock (Alerts) return Alerts.Contains(message); }

    /// <summary>
    /// Disposal runs in dependency order: services and the dispatcher stop first, then pooled
    /// connections are cleared so none stay open when the server stops. Only an IOException from
    /// deleting the folder is ignored.
    /// </summary>
    public void Dispose()
    {
        Services.Dispose();
        Ui.Dispose();
        SqlConnection.ClearAllPools();
        Server.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
