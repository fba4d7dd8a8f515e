using Dapper;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.Interfaces.ConnectionsCheck.MainDbConnectionCheck;
using PregledArtikala.Application.Interfaces.Initialization;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Entity.Models.POSSystem;
using PregledArtikala.Host;

namespace PregledArtikala.Tests;

/// <summary>What the jobs rest on in the Data layer, against the SQL Server stand-in.</summary>
public class DataLayerTests
{
    /// <summary>
    /// The Settings row inserted before the second run must survive it: re-running the initializers
    /// has to leave existing rows alone, not recreate or reseed the table.
    /// </summary>
    [Fact]
    public async Task Initializers_RunTwice_TheSecondChangesNothing()
    {
        using var app = new TestApp();
        await app.InitializeDatabasesAsync();
        // Exactly one row goes in here, so the count of 1 checked below shows the second run
        // neither dropped nor duplicated it.
        app.Sql("PregledArtikalaDb", "INSERT INTO Settings (PrinterName, PaperWidthMm, FooterText, HeaderText) VALUES ('P', 80, 'F', 'H')");
        string Schema()
        {
            using var c = new SqlConnection(app.ConnectionString("PregledArtikalaDb"));
            // The snapshot joins the column names of both tables and every index name, so any
            // column or index added or dropped by the second run changes the string.
            return string.Join(";", c.Query<string>("SELECT name FROM sys.columns WHERE object_id = OBJECT_ID('Settings') OR object_id = OBJECT_ID('LocalArticles')"))
                + "|" + string.Join(";", c.Query<string>("SELECT name FROM sys.indexes ORDER BY name"));
        }
        var before = Schema();

        // The second pass calls the initializer and the till migration directly, with the same
        // data folder the first pass used.
        await app.Get<IMainDbInitializer>().EnsureCreatedOrAttachedAsync(null, Path.Combine(CompositionRoot.AppDataFolder, "Database"));
        await app.Get<IPosSystemMigrationService>().ApplyMigrationsAsync();

        Assert.Equal(before, Schema());
        // These two names guard against a snapshot that is equal only because both runs created
        // nothing.
        Assert.Contains("ItemsHeaderName", before);
        Assert.Contains("UX_LocalArticles_ArticleId", before);
        using var main = new SqlConnection(app.ConnectionString("PregledArtikalaDb"));
        Assert.Equal(1, main.ExecuteScalar<int>("SELECT COUNT(*) FROM Settings"));
        using var master = new SqlConnection(app.ConnectionString("master"));
        // The database must be registered once; a re-run that attached it a second time would show
        // a count of 2.
        Assert.Equal(1, master.ExecuteScalar<int>("SELECT COUNT(*) FROM sys.databases WHERE name = @name", new { name = "PregledArtikalaDb" }));
        using var till = new SqlConnection(app.ConnectionString("TillDb"));
        // COUNT of a column counts only non-null values, so this needs the migrated column to
        // exist and to hold nothing yet.
        Assert.Equal(0, till.ExecuteScalar<int>("SELECT COUNT(RazdvajanjeStavkaReferenceID) FROM tblTempPorudzbina"));
    }

    [Fact]
    public async Task ConnectionCheck_AnUnknownDatabaseAnswersNotOk()
    {
        using var app = new TestApp();

        // On failure the second element carries the SQL Server error text instead of a database
        // name.
        var (ok, dbName) = await app.Get<IMainDbConnectionCheck>().GetCurrentDatabaseNameAsync(app.ConnectionString("NoSuchDb"));

        Assert.False(ok);
        Assert.Contains("Cannot open database \"NoSuchDb\"", dbName);
    }

    [Fact]
    public async Task BulkInserts_LandTheirRows_AndRaiseTheWatermarks()
    {
        using var app = new TestApp();
        await app.InitializeDatabasesAsync();

        await app.Get<ILocalArticlesRepository>().BulkInsertArticlesAsync(
            [new POSSystemArticles { ArtikalId = 7, NazivArtikla = "Juice", Cena1 = 180.5m }, new POSSystemArticles { ArtikalId = 9, NazivArtikla = "Tea", Cena1 = 120 }]);
        await app.Get<ILocalWaitersRepository>().BulkInsertWaitersAsync([new POSSystemWaiters { UserID = 4, Username = "Eva", Password = "4444", Level = 2 }]);
        await app.Get<ILocalOrderRepository>().BulkInsertOrdersAsync(
            [new POSSystemOrder { RacunId = 12, Datum = DateTime.Now, BrojRacuna = 1, UserId = 4, Username = "Eva", TipRacunaID = 1 }]);
        await app.Get<ILocalOrderDetailsRepository>().BulkInsertOrdersDetailsAsync(
            [new POSSystemOrderDetails { StavkaId = 30, ArtikalId = 7, Kolicina = 2, Cena = 180.5m, RacunId = 12 }]);

        Assert.Equal(9, await app.Get<ILocalArticlesRepository>().GetMaxArticleIdAsync());
        Assert.Equal(4, await app.Get<ILocalWaitersRepository>().GetMaxUserIdAsync());
        Assert.Equal(12, await app.Get<ILocalOrderRepository>().GetMaxRacunIdAsync());
        Assert.Equal(30, await app.Get<ILocalOrderDetailsRepository>().GetMaxStavkaIdAsync());
        var lines = await app.Get<ILocalQueriesRepository>().GetOrderDetailsByIdAsync(12, CancellationToken.None);
        var line = Assert.Single(lines);
        // The line joins the article name and the waiter name through UserId 4; its total is 2 ×
        // 180.5 = 361.
        Assert.Equal(("Juice", 2, 361m, "Eva"), (line.NazivArtikla, line.Kolicina, line.UkupnaCena, line.WaiterName));
        Assert.Equal("Eva", (await app.Get<ILocalUsersRepository>().GetUserByPasswordAsync("4444"))?.Username);
    }

    [Fact]
    public async Task WatermarksAndBulkInserts_ReportAnUnreachableDatabase()
    {
        using var app = new TestApp();
        // Nothing listens on a free port, so every call below fails to connect.
        app.Settings.MainAppDbConnectionString = app.ConnectionString("PregledArtikalaDb", TestApp.FreePort());

        // Each watermark read and each bulk insert must throw, so an unreachable database can
        // never pass for an empty one with a watermark of 0.
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalArticlesRepository>().GetMaxArticleIdAsync());
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalWaitersRepository>().GetMaxUserIdAsync());
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalOrderRepository>().GetMaxRacunIdAsync());
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalOrderDetailsRepository>().GetMaxStavkaIdAsync());
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalArticlesRepository>().BulkInsertArticlesAsync([new POSSystemArticles { ArtikalId = 7 }]));
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalWaitersRepository>().BulkInsertWaitersAsync([new POSSystemWaiters { UserID = 4 }]));
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalOrderRepository>().BulkInsertOrdersAsync([new POSSystemOrder { RacunId = 12 }]));
        await Assert.ThrowsAsync<SqlException>(() => app.Get<ILocalOrderDetailsRepository>().BulkInsertOrdersDetailsAsync([new POSSystemOrderDetails { StavkaId = 30 }]));
    }

    [Fact]
    public async Task PrintedTotals_AreSplitIntoTodayAndYesterday_CountingPrintBatches()
    {
        using var app = new TestApp();
        await app.InitializeDatabasesAsync();
        // Marko has two lines today in one print batch (100 + 50), one line yesterday (70), one
        // unprinted line and one from three days ago; Ana has one line.
        app.Sql("PregledArtikalaDb", """
            INSERT INTO OpenTableItemsTrackings (SingleItemId, DatePrinted, IsPrinted, WaiterName, TotalBySingleItemIdId, PrintBatchId) VALUES
                (1, GETDATE(), 1, 'Marko', 100, '11111111-1111-1111-1111-111111111111'),
                (2, GETDATE(), 1, 'Marko', 50, '11111111-1111-1111-1111-111111111111'),
                (3, DATEADD(DAY, -1, GETDATE()), 1, 'Marko', 70, '22222222-2222-2222-2222-222222222222'),
                (4, GETDATE(), 0, 'Marko', 999, '33333333-3333-3333-3333-333333333333'),
                (5, DATEADD(DAY, -3, GETDATE()), 1, 'Marko', 999, '44444444-4444-4444-4444-444444444444'),
                (6, GETDATE(), 1, 'Ana', 10, '55555555-5555-5555-5555-555555555555');
            """);

        var totals = (await app.Get<ILocalTotalRepository>().GetPrintedTableTotalsAsync("Marko", CancellationToken.None)).ToList();

        var marko = Assert.Single(totals);
        // The count is of print batches, not lines: the two lines of today's batch count as 1
        // order worth 150. The unprinted line and the three-day-old one are left out.
        Assert.Equal((1, 150m, 1, 70m), (marko.TodayOrdersCount, marko.TodayTotalAmount, marko.YesterdayOrdersCount, marko.YesterdayTotalAmount));
        // A null waiter name returns a row for every waiter, here Marko and Ana.
        Assert.Equal(2, (await app.Get<ILocalTotalRepository>().GetPrintedTableTotalsAsync(null!, CancellationToken.None)).Count());
    }
}
