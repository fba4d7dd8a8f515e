/*
 * Ensures that the main application database exists on the SQL Server instance named by the main
 * connection string, and that it has the tables and indexes this program uses.
 * EnsureCreatedOrAttachedAsync connects to master and checks sys.databases. If the database is
 * missing, it either attaches an existing .mdf from the given folder or creates new data and log
 * files there. It then runs one guarded schema script inside the target database. Names and paths
 * are escaped before they are spliced into SQL text, and every schema step checks first, so
 * calling it again on a ready database adds nothing.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.Initialization;

namespace PregledArtikala.Data.Services.Initialization;

public class MainDbInitializer : IMainDbInitializer
{
    /// <summary>
    /// Supplies the saved main connection string when the caller passes no override.
    /// </summary>
    private readonly IDatabaseConnectionSettings _dbSettings;

    public MainDbInitializer(IDatabaseConnectionSettings dbSettings)
    {
        _dbSettings = dbSettings;
    }

    /// <summary>
    /// A non-null override wins over the saved string, even when it is empty. A null, empty or
    /// whitespace result makes the call return without touching any server. A string with no
    /// Initial Catalog throws InvalidOperationException before any folder is created or any
    /// connection is opened.
    /// </summary>
    public async Task EnsureCreatedOrAttachedAsync(
        string? connectionStringOverride,
        string dbFilesFolder,
        CancellationToken ct = default)
    {
        var effectiveConn =
            connectionStringOverride ?? _dbSettings.MainAppDbConnectionString;

        if (string.IsNullOrWhiteSpace(effectiveConn))
            return;

        var builder = new SqlConnectionStringBuilder(effectiveConn);
        // Raises the login timeout to at least 15 seconds and keeps longer ones: a timeout of 5
        // becomes 15, while 30 stays 30.
        builder.ConnectTimeout = Math.Max(15, builder.ConnectTimeout);

        var dbName = builder.InitialCatalog;

        if (string.IsNullOrWhiteSpace(dbName))
            throw new InvalidOperationException(
                "Main DB connection string must include Initial Catalog.");

        // The folder is created on this machine, but SQL Server opens the FILENAME paths itself,
        // so the paths must make sense to the server process.
        Directory.CreateDirectory(dbFilesFolder);

        // With catalog Shop and folder D:\Data, the files are D:\Data\Shop.mdf and
        // D:\Data\Shop_log.ldf; the catalog name decides both file names.
        var mdfPath = Path.Combine(dbFilesFolder, dbName + ".mdf");
        var ldfPath = Path.Combine(dbFilesFolder, dbName + "_log.ldf");

        var mdfSqlPath = EscapeSqlLiteral(mdfPath);
        var ldfSqlPath = EscapeSqlLiteral(ldfPath);

        // The name is used in two forms: between square brackets as an identifier, where ] is
        // doubled (a]b becomes [a]]b]), and inside N'' literals as the logical file name, where
        // single quotes are doubled.
        var dbIdentifier = dbName.Replace("]", "]]");
        var dbNameSql = EscapeSqlLiteral(dbName);

        // 🔥 USE MASTER CONNECTION FOR DB CREATE / ATTACH
        var masterBuilder = new SqlConnectionStringBuilder(builder.ConnectionString)
        {
            InitialCatalog = "master",
            AttachDBFilename = ""
        };

        // The connection goes to master with AttachDBFilename cleared, because logging in to a
        // catalog that does not exist yet would fail.
        await using var conn = new SqlConnection(masterBuilder.ConnectionString);
        // The connection stays on master until the schema script's USE statement switches it to
        // the target database for the rest of that batch.
        await conn.OpenAsync(ct);

        // CREATE OR ATTACH DATABASE
        var exists = await conn.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(*) FROM sys.databases WHERE name = @name",
            new { name = dbName },
            cancellationToken: ct));

        // When the database is already registered on the server, both branches are skipped and
        // only the schema script runs, whatever files are in the folder.
        if (exists == 0)
        {
            // An .mdf left in the folder, for example after a detach or on reinstall, is attached
            // as it is, so its existing data and tables are kept.
            if (File.Exists(mdfPath))
            {
                await conn.ExecuteAsync(new CommandDefinition(
                    $@"
                    CREATE DATABASE [{dbIdentifier}]
                    ON (FILENAME = N'{mdfSqlPath}')
                    FOR ATTACH;", cancellationToken: ct));
            }
            else
            {
                // Otherwise new files are created, starting at 8 MB each and growing in 64 MB
                // steps, with logical names equal to the catalog name and the catalog name plus
                // _log.
                await conn.ExecuteAsync(new CommandDefinition(
                    $@"
                    CREATE DATABASE [{dbIdentifier}]
                    ON PRIMARY
                    (
                        NAME = N'{dbNameSql}',
                        FILENAME = N'{mdfSqlPath}',
                        SIZE = 8MB,
                        FILEGROWTH = 64MB
                    )
                    LOG ON
                    (
                        NAME = N'{dbNameSql}_log',
                        FILENAME = N'{ldfSqlPath}',
                        SIZE = 8MB,
                        FILEGROWTH = 64MB
                    );", cancellationToken: ct));
            }
        }

        // SCHEMA CREATION
        await conn.ExecuteAsync(new CommandDefinition($@"
            USE [{dbIdentifier}];

            IF OBJECT_ID('LocalArticles') IS NULL
            CREATE TABLE LocalArticles(
                Id INT IDENTITY PRIMARY KEY,
                ArticleId INT NOT NULL,
                ArticleName NVARCHAR(50) NOT NULL,
                Price1 DECIMAL(18,2) NOT NULL,
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF OBJECT_ID('LocalOrderDetails') IS NULL
            CREATE TABLE LocalOrderDetails(
                Id INT IDENTITY PRIMARY KEY,
                ItemId INT NOT NULL,
                ArticleId INT NOT NULL,
                Amount DECIMAL(18,2) NOT NULL,
                Price DECIMAL(18,2) NOT NULL,
                ReceiptId INT NOT NULL,
                CalculatedOrderID INT NOT NULL,
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF OBJECT_ID('LocalOrders') IS NULL
            CREATE TABLE LocalOrders(
                Id INT IDENTITY PRIMARY KEY,
                ReceiptId INT NOT NULL,
                OrderDate DATETIME NOT NULL,
                ReceiptNumber INT NOT NULL,
                UserId INT NOT NULL,
                Username NVARCHAR(50) NOT NULL,
                CalculatedOrder DECIMAL(18,2) NOT NULL,
                ReceiptTypeID INT NOT NULL,
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF OBJECT_ID('LocalWaiters') IS NULL
            CREATE TABLE LocalWaiters(
                Id INT IDENTITY PRIMARY KEY,
                UserID INT NOT NULL,
                Username NVARCHAR(50) NOT NULL,
                Password NVARCHAR(50) NOT NULL,
                Level INT NOT NULL,
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF OBJECT_ID('OrdersTrackings') IS NULL
            CREATE TABLE OrdersTrackings(
                Id INT IDENTITY PRIMARY KEY,
                OrderNumber INT NOT NULL,
                DatePrinted DATE NOT NULL,
                IsPrinted TINYINT NOT NULL DEFAULT(0),
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF OBJECT_ID('OpenTableItemsTrackings') IS NULL
            CREATE TABLE OpenTableItemsTrackings(
                Id INT IDENTITY PRIMARY KEY,
                SingleItemId INT NOT NULL,
                RazdvajanjeStavkaReferenceID INT NULL,
                DatePrinted DATETIME NOT NULL,
                IsPrinted TINYINT NOT NULL DEFAULT(0),
                WaiterName NVARCHAR(50) NOT NULL,
                TotalBySingleItemIdId DECIMAL(18,2) NOT NULL DEFAULT(0),
                PrintBatchId UNIQUEIDENTIFIER NULL,
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF OBJECT_ID('Settings') IS NULL
            CREATE TABLE Settings(
                Id INT IDENTITY PRIMARY KEY,
                PrinterName NVARCHAR(50) NOT NULL,
                HeaderText NVARCHAR(250) NOT NULL,
                FooterText NVARCHAR(250) NOT NULL,
                PaperWidthMm INT NOT NULL,
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF COL_LENGTH('Settings', 'ItemsHeaderName') IS NULL
                ALTER TABLE Settings ADD ItemsHeaderName NVARCHAR(250) NOT NULL DEFAULT('');

            IF OBJECT_ID('Users') IS NULL
            CREATE TABLE Users(
                Id INT IDENTITY PRIMARY KEY,
                Username NVARCHAR(50) NOT NULL,
                Password NVARCHAR(50) NOT NULL,
                Level INT NOT NULL,
                LastSyncTime DATETIME NOT NULL DEFAULT(GETDATE())
            );

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_LocalArticles_ArticleId')
            CREATE UNIQUE INDEX UX_LocalArticles_ArticleId ON LocalArticles(ArticleId);

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_LocalOrderDetails_ItemId')
            CREATE UNIQUE INDEX UX_LocalOrderDetails_ItemId ON LocalOrderDetails(ItemId);

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_LocalOrders_ReceiptId')
            CREATE UNIQUE INDEX UX_LocalOrders_ReceiptId ON LocalOrders(ReceiptId);

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_LocalWaiters_UserID')
            CREATE UNIQUE INDEX UX_LocalWaiters_UserID ON LocalWaiters(UserID);

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_OpenTableItemsTrackings_SingleItemId')
            CREATE UNIQUE INDEX UX_OpenTableItemsTrackings_SingleItemId ON OpenTableItemsTrackings(SingleItemId);

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_OpenTableItemsTrackings_RazdvajanjeRef')
            CREATE INDEX IX_OpenTableItemsTrackings_RazdvajanjeRef ON OpenTableItemsTrackings(RazdvajanjeStavkaReferenceID) INCLUDE(IsPrinted);
        ", cancellationToken: ct));
    }

    /// <summary>
    /// Doubles single quotes so the text can sit inside a T-SQL N'' literal, e.g. C:\a'b becomes
    /// C:\a''b; it changes nothing else.
    /// </summary>
    internal static string EscapeSqlLiteral(string path)
        => path.Replace("'", "''");
}
