using System.Globalization;
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json.Linq;
using PregledArtikala.Application.Factories.OpenTablesDetailsScreenViewModelFactory;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.DataSyncService;
using PregledArtikala.Application.Interfaces.LocalisationService;
using PregledArtikala.Application.Interfaces.SettingsService;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Application.Messages;
using PregledArtikala.Application.Navigation;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.Repositories.Settings;
using PregledArtikala.Application.Services.Licensing;
using PregledArtikala.Application.ViewModels;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Data.Services.SettingsService;
using PregledArtikala.Host;

namespace PregledArtikala.Tests;

/// <summary>One test for each job, through the program's own composition.</summary>
public class JobTests
{
    /// <summary>
    /// One app starts normally; a second, whose till connection points at a free port, must raise a
    /// fatal alert.
    /// </summary>
    [Fact]
    public async Task Start_ShowsTillDatabaseSeedsSettingsAndLogin_AndAnUnreachableTillIsFatal()
    {
        using (var app = new TestApp())
        {
            var main = await app.StartAsync();

            Assert.Equal("TillDb", main.DbName);
            Assert.IsType<LoginScreenViewModel>(main.CurrentRootViewModel);
            // The printer name comes from the settings seeded at start.
            Assert.Equal("TestPrinter", (await app.Get<IAppSettingsRepository>().GetAsync()).PrinterName);
        }

        using (var app = new TestApp())
        {
            app.Settings.POSSystemDbConnectionString = app.ConnectionString("TillDb", TestApp.FreePort());
            // Building the main view model on the UI thread is what starts the startup work, so no
            // explicit start call is needed here.
            app.OnUi(() => app.Get<MainScreenViewModel>());

            await app.Until(() => app.Alerts.Any(a => a.StartsWith("FATAL: ") && a.Contains("POS system source database")));
        }
    }

    [Fact]
    public async Task Sync_CopiesNewRowsOnce_AndANewReceiptReachesTheOpenReceiptsScreen()
    {
        using var app = new TestApp();
        var main = await app.StartAsync();

        // The startup sync has already copied the till rows: three articles in name order, three
        // waiters and receipt 1 with two lines.
        var articles = await app.Get<ILocalArticlesQueriesRepository>().GetAllArticlesAsync(CancellationToken.None);
        Assert.Equal(["Cappuccino", "Espresso", "Tonic"], articles.Select(a => a.Naziv));
        Assert.Equal(3, await app.Get<ILocalWaitersRepository>().GetMaxUserIdAsync());
        var receipts = (await app.Get<ILocalQueriesRepository>().GetOrderSummariesAsync(CancellationToken.None)).ToList();
        Assert.Equal([1], receipts.Select(r => r.RacunId));
        Assert.Equal(2, (await app.Get<ILocalQueriesRepository>().GetOrderDetailsByIdAsync(1, CancellationToken.None)).Count);

        // A second round with nothing new must copy nothing and report that.
        await app.Get<IDataSyncService>().PerformSyncAsync();
        await app.Until(() => main.LastSyncMessage == "No new data to sync.");

        var shell = await app.LoginAsync(main, "2222");
        var orders = await app.NavigateAsync<OrdersScreenViewModel>(shell, s => s.NavigateToOrdersCommand);
        await app.Until(() => orders.Orders.Count == 1);
        // Every change to the receipts list must be raised on the UI thread, even though the sync
        // runs elsewhere.
        var uiThread = app.OnUi(() => Environment.CurrentManagedThreadId);
        var changeThreads = new List<int>();
        orders.Orders.CollectionChanged += (_, _) => { lock (changeThreads) changeThreads.Add(Environment.CurrentManagedThreadId); };
        // Values are positional: receipt 4 gets one line of quantity 1 at 250, so its total is
        // 250.
        app.Till("INSERT INTO tblRacuni VALUES (4, GETDATE(), 504, 1, 1, 0); INSERT INTO tblRacunDetalji VALUES (3, 4, 3, 1, 250, 0);");
        await app.Get<IDataSyncService>().PerformSyncAsync();

        // The new receipt must come first in the list, ahead of receipt 1.
        await app.Until(() => orders.Orders.Count == 2 && orders.Orders[0].RacunId == 4 && orders.Orders[0].UkupnaCena == 250);
        lock (changeThreads) Assert.All(changeThreads, id => Assert.Equal(uiThread, id));

        // The main database cannot be reached: the round reports a failure, not copied rows.
        app.Settings.MainAppDbConnectionString = app.ConnectionString("PregledArtikalaDb", TestApp.FreePort());
        await app.Get<IDataSyncService>().PerformSyncAsync();
        await app.Until(() => main.LastSyncMessage == "Sync failed, will retry.");
    }

    [Fact]
    public async Task Login_RejectsEmptyAndWrongPasswords_OpensTheShell_AndLogoutReturnsToLogin()
    {
        using var app = new TestApp();
        var main = await app.StartAsync();
        var login = (LoginScreenViewModel)main.CurrentRootViewModel!;
        // The login command is tried only once the licence information has been cleared.
        await app.Until(() => login.LicenseExpiryInfo == "");

        // With no password entered the command only alerts.
        await app.OnUi(() => login.ConfirmLoginCommand.ExecuteAsync(null));
        Assert.True(app.Alerted("Please enter password."));
        app.OnUi(() => login.EnteredPassword = "9999");
        await app.OnUi(() => login.ConfirmLoginCommand.ExecuteAsync(null));
        Assert.True(app.Alerted("Wrong password, please try again."));
        // A wrong password alerts and leaves the same login view model in place.
        Assert.Same(login, main.CurrentRootViewModel);

        var shell = await app.LoginAsync(main, "2222");
        var session = app.Get<IUserSessionService>();
        // Password 2222 belongs to Marko, a non-admin, and the shell opens on the items screen.
        Assert.Equal("Marko", session.DisplayName);
        Assert.False(session.IsAdmin);
        Assert.IsType<ItemsScreenViewModel>(shell.CurrentViewModel);

        app.OnUi(() => shell.LogoutCommand.Execute(null));
        Assert.Null(session.CurrentUser);
        Assert.IsType<LoginScreenViewModel>(main.CurrentRootViewModel);
    }

    [Fact]
    public async Task Shell_EachNavigateCommandShowsItsScreen_AndDisposesTheOneItReplaces()
    {
        using var app = new TestApp();
        var shell = await app.LoginAsync(await app.StartAsync(), "1111");

        var orders = await app.NavigateAsync<OrdersScreenViewModel>(shell, s => s.NavigateToOrdersCommand);
        // While shown, the receipts screen listens for finished syncs; once it is replaced it must
        // stop listening, which shows it was disposed.
        Assert.True(WeakReferenceMessenger.Default.IsRegistered<SyncCompletedMessage>(orders));
        var tables = await app.NavigateAsync<OpenTablesScreenViewModel>(shell, s => s.NavigateToOpenTablesCommand);
        Assert.False(WeakReferenceMessenger.Default.IsRegistered<SyncCompletedMessage>(orders));
        await app.NavigateAsync<TotalScreenViewModel>(shell, s => s.NavigateToTotalCommand);
        Assert.False(WeakReferenceMessenger.Default.IsRegistered<SyncCompletedMessage>(tables));
        await app.NavigateAsync<SettingsScreenViewModel>(shell, s => s.NavigateToSettingsCommand);
        await app.NavigateAsync<RegisterHwIdViewModel>(shell, s => s.NavigateToRegisterHwIdCommand);
        await app.NavigateAsync<ItemsScreenViewModel>(shell, s => s.NavigateToItemsCommand);

        // Disposing the shell also clears the shared navigation store.
        app.OnUi(() => shell.Dispose());
        Assert.Null(app.Get<NavigationStore>().CurrentViewModel);
    }

    [Fact]
    public async Task Articles_SearchNarrowsTheList_AndTheReceiptKeepsQuantitiesAndTotal()
    {
        using var app = new TestApp();
        var shell = await app.LoginAsync(await app.StartAsync(), "2222");
        var items = (ItemsScreenViewModel)shell.CurrentViewModel!;
        // Espresso and Cappuccino are captured before the search, so they can still be added while
        // the list is narrowed.
        await app.Until(() => items.Artikli.Count == 3);
        var espresso = items.Artikli.Single(a => a.Naziv == "Espresso");
        var cappuccino = items.Artikli.Single(a => a.Naziv == "Cappuccino");

        // The lower-case "cap" still finds Cappuccino, so the search ignores case.
        app.OnUi(() => items.SearchText = "cap");
        await app.Until(() => items.Artikli.Count == 1 && items.Artikli[0].Naziv == "Cappuccino");

        app.OnUi(() =>
        {
            items.AddToReceiptCommand.Execute(espresso);
            items.AddToReceiptCommand.Execute(espresso);
            items.AddToReceiptCommand.Execute(cappuccino);
        });
        // Adding Espresso twice raises its quantity instead of adding a line: 2 × 150 = 300, plus
        // 200 for Cappuccino gives 500.
        Assert.Equal(2, items.ReceiptItems.Count);
        Assert.Equal(2, items.ReceiptItems[0].Kolicina);
        Assert.Equal(300m, items.ReceiptItems[0].UkupnaCena);
        Assert.Equal(500m, items.ReceiptTotal);

        // Removing takes off one unit, not the whole line: 500 − 150 = 350.
        app.OnUi(() => items.RemoveFromReceiptCommand.Execute(items.ReceiptItems[0]));
        Assert.Equal(1, items.ReceiptItems[0].Kolicina);
        Assert.Equal(350m, items.ReceiptTotal);
        // Cappuccino's quantity was 1, so removing it drops the line.
        app.OnUi(() => items.RemoveFromReceiptCommand.Execute(items.ReceiptItems[1]));
        Assert.Single(items.ReceiptItems);

        app.OnUi(() => items.ClearReceiptCommand.Execute(null));
        Assert.Empty(items.ReceiptItems);
        Assert.Equal(0m, items.ReceiptTotal);
    }

    [Fact]
    public async Task OpenTables_AdminSeesEveryTableInNameOrder_AWaiterOnlyTheirOwn_AndOneOpens()
    {
        using var app = new TestApp();
        var main = await app.StartAsync();

        var shell = await app.LoginAsync(main, "1111");
        var tables = await app.NavigateAsync<OpenTablesScreenViewModel>(shell, s => s.NavigateToOpenTablesCommand);
        // T2 comes before T10, so names are ordered by their number and not character by
        // character, which would put T10 first.
        await app.Until(() => tables.OpenTables.Select(t => t.TableName).SequenceEqual(["T2", "T10"]));
        app.OnUi(() => shell.LogoutCommand.Execute(null));

        shell = await app.LoginAsync(main, "2222");
        tables = await app.NavigateAsync<OpenTablesScreenViewModel>(shell, s => s.NavigateToOpenTablesCommand);
        // Marko sees only his own table, whose total is 500.
        await app.Until(() => tables.OpenTables.Count == 1 && tables.OpenTables[0].TableName == "T2");
        Assert.Equal(500m, tables.OpenTables[0].TableTotal);

        app.OnUi(() => tables.NavigateToTableDetailsCommand.Execute(tables.OpenTables[0]));
        await app.Until(() => shell.CurrentViewModel is OpenTablesDetailsScreenViewModel { DisplayTableName: "T2", IsBusy: false });
    }

    /// <summary>
    /// Opens a table straight through the factory, skipping the list, and waits until either lines
    /// or group tabs have loaded.
    /// </summary>
    private static async Task<OpenTablesDetailsScreenViewModel> OpenTableAsync(TestApp app, ShellViewModel shell, int tableId, string name, int waiterId)
    {
        app.OnUi(() => app.Get<NavigationStore>().CurrentViewModel =
            app.Get<IOpenTableDetailsScreenViewModelFactory>().CreateOpenTablesDetailsScreenViewModel(tableId, name, waiterId));
        await app.Until(() => shell.CurrentViewModel is OpenTablesDetailsScreenViewModel { IsBusy: false, OrderDetails.Count: > 0 } or OpenTablesDetailsScreenViewModel { IsBusy: false, GroupTabs.Count: > 0 });
        return (OpenTablesDetailsScreenViewModel)shell.CurrentViewModel!;
    }

    [Fact]
    public async Task TableCharge_TabsPerGroup_TrialRefuses_TheWaiterPrintsOnce_AnotherWaiterIsRefused()
    {
        using var app = new TestApp();
        var main = await app.StartAsync();
        var shell = await app.LoginAsync(main, "2222");
        var details = await OpenTableAsync(app, shell, 2, "T2", 2);

        // Table 2 splits into groups 1 and 2, worth 300 and 200, which together make the table's
        // 500.
        Assert.True(details.HasMultipleGroups);
        Assert.Equal([1, 2], details.GroupTabs.Select(g => g.Grupa));
        Assert.Equal(300m, details.UkupnaSuma);
        app.OnUi(() => details.SelectedGroupTab = details.GroupTabs[1]);
        Assert.Equal(200m, details.UkupnaSuma);
        app.OnUi(() => details.SelectedGroupTab = details.GroupTabs[0]);

        // In trial mode printing only alerts and nothing reaches the printer.
        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        Assert.True(app.Alerted("Print is not available in Trial mode."));
        Assert.Empty(app.Receipts("TestPrinter"));

        app.Get<IAppSession>().SetTrialStatus(false);
        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        var receipt = Assert.Single(app.Receipts("TestPrinter"));
        Assert.Contains("2 x Espresso", receipt);
        Assert.Contains("300.00", receipt);
        // After a real print the table is recorded as printed.
        Assert.True(await app.Get<ILocalOpenTablesTrackingRepository>().HasAnyPrintedItemAsync([2], [null], CancellationToken.None));

        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        Assert.True(app.Alerted("This table has already been printed."));

        app.OnUi(() => shell.LogoutCommand.Execute(null));
        // Another waiter selects group 2, which has not been printed, so the refusal comes from
        // the waiter check and not from the earlier print.
        shell = await app.LoginAsync(main, "3333");
        details = await OpenTableAsync(app, shell, 2, "T2", 2);
        app.OnUi(() => details.SelectedGroupTab = details.GroupTabs[1]);
        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        Assert.True(app.Alerted("Only the waiter who opened this table can print."));
        Assert.Single(app.Receipts("TestPrinter"));
    }

    [Fact]
    public async Task Receipts_ListAndDetails_PrintRefusedInTrial_ThenPrintedAndMarkedOnce()
    {
        using var app = new TestApp();
        var shell = await app.LoginAsync(await app.StartAsync(), "2222");
        var orders = await app.NavigateAsync<OrdersScreenViewModel>(shell, s => s.NavigateToOrdersCommand);
        await app.Until(() => orders.Orders.Count == 1);
        Assert.Equal(500m, orders.Orders[0].UkupnaCena);
        Assert.False(orders.Orders[0].IsPrinted);

        app.OnUi(() => orders.NavigateToOrderDetailsCommand.Execute(orders.Orders[0]));
        await app.Until(() => shell.CurrentViewModel is OrderDetailsScreenViewModel { IsBusy: false, OrderDetails.Count: 2 });
        var details = (OrderDetailsScreenViewModel)shell.CurrentViewModel!;
        Assert.Equal(500m, details.UkupnaSuma);
        // Lines are listed by article name.
        Assert.Equal(["Cappuccino", "Espresso"], details.OrderDetails.Select(d => d.NazivArtikla));

        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        Assert.True(app.Alerted("Print is not available in Trial mode."));

        app.Get<IAppSession>().SetTrialStatus(false);
        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        var receipt = Assert.Single(app.Receipts("TestPrinter"));
        Assert.Contains("500.00", receipt);

        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        // A second print of the same receipt is refused and nothing more is printed.
        Assert.True(app.Alerted("Receipt for RacunId: 1 is already printed."));
        Assert.Single(app.Receipts("TestPrinter"));

        app.OnUi(() => details.NavigateBackCommand.Execute(null));
        // Back on the list, the receipt now shows as printed.
        await app.Until(() => shell.CurrentViewModel is OrdersScreenViewModel { Orders: [{ IsPrinted: true }] });
    }

    [Fact]
    public async Task PrintedTotals_AWaiterSeesTheirOwnToday_AnAdminSeesEveryWaiter()
    {
        using var app = new TestApp();
        var main = await app.StartAsync();
        app.Get<IAppSession>().SetTrialStatus(false);
        var shell = await app.LoginAsync(main, "2222");
        var details = await OpenTableAsync(app, shell, 2, "T2", 2);
        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        var totals = await app.NavigateAsync<TotalScreenViewModel>(shell, s => s.NavigateToTotalCommand);
        // Marko sees only his own row: one print batch worth 300, the group 1 total.
        var own = Assert.Single(totals.Totals);
        Assert.Equal(("Marko", 1, 300m), (own.WaiterName, own.TodayOrdersCount, own.TodayTotalAmount));
        app.OnUi(() => shell.LogoutCommand.Execute(null));

        shell = await app.LoginAsync(main, "1111");
        details = await OpenTableAsync(app, shell, 1, "T10", 1);
        await app.OnUi(() => details.PrintReceiptCommand.ExecuteAsync(null));
        totals = await app.NavigateAsync<TotalScreenViewModel>(shell, s => s.NavigateToTotalCommand);
        // An admin sees every waiter who printed; the names are sorted here because the screen's
        // order is not checked.
        Assert.Equal(["Ana", "Marko"], totals.Totals.Select(t => t.WaiterName).Order());
    }

    [Fact]
    public async Task Settings_ShowsSavedValues_SavesPrinterAndLanguage_AndSkipsThePrinterPartWithoutOne()
    {
        using var app = new TestApp();
        var shell = await app.LoginAsync(await app.StartAsync(), "2222");
        var settings = await app.NavigateAsync<SettingsScreenViewModel>(shell, s => s.NavigateToSettingsCommand);
        // Loading of printers must finish before the saved values are read.
        await app.Until(() => settings.CurrentSavedPrinterName == "TestPrinter" && !settings.IsLoadingPrinters);
        Assert.Equal(("TABLE CHARGE", "Thank you", 80), (settings.HeaderText, settings.FooterText, settings.CurrentPaperWidth));
        Assert.Equal("English", settings.SelectedLanguage);

        // The language change is written to the user file and shared services, so the finally
        // block puts English back even when an assert fails.
        try
        {
            app.OnUi(() =>
            {
                settings.SelectedPrinter = "Kitchen";
                // The 58 mm choice is saved as a paper width of 58.
                settings.Is58mm = true;
                settings.SelectedLanguage = "Italian";
            });
            await app.OnUi(() => settings.SaveCommand.ExecuteAsync(null));

            var saved = await app.Get<IAppSettingsRepository>().GetAsync();
            Assert.Equal(("Kitchen", 58), (saved.PrinterName, saved.PaperWidthMm));
            var userFile = JObject.Parse(File.ReadAllText(Path.Combine(CompositionRoot.AppDataFolder, "appsettings.json")));
            // The language name "Italian" is stored as the culture code it-IT, in the user file
            // and in both services.
            Assert.Equal("it-IT", (string?)userFile["LanguageAndCurrencySettings"]?["Language"]);
            Assert.Equal("it-IT", app.Get<ILocalizationService>().CurrentCulture);
            Assert.Equal("it-IT", app.Get<IDatabaseConnectionSettings>().Language);

            settings = await app.NavigateAsync<SettingsScreenViewModel>(shell, s => s.NavigateToSettingsCommand);
            await app.Until(() => settings.CurrentSavedPrinterName == "Kitchen" && !settings.IsLoadingPrinters);
            Assert.Equal(("Italian", true), (settings.SelectedLanguage, settings.Is58mm));
            // With no printer selected, the printer part of the save is skipped, so the header
            // change is not stored.
            app.OnUi(() => { settings.SelectedPrinter = null; settings.HeaderText = "CHANGED"; });
            await app.OnUi(() => settings.SaveCommand.ExecuteAsync(null));
            Assert.Equal("TABLE CHARGE", (await app.Get<IAppSettingsRepository>().GetAsync()).HeaderText);
        }
        finally
        {
            app.Get<ILocalizationService>().SetLanguage("en-US");
        }
    }

    [Fact]
    public async Task Licence_EmptyKeyIsAsked_AKeyIsRefused_AndTrialModeStays()
    {
        using var app = new TestApp();
        var shell = await app.LoginAsync(await app.StartAsync(), "2222");
        var register = await app.NavigateAsync<RegisterHwIdViewModel>(shell, s => s.NavigateToRegisterHwIdCommand);
        // The masked id shows the first eight characters followed by eight dots.
        Assert.Equal(register.HardwareId[..8] + "••••••••", register.MaskedHardwareId);

        // An empty key is refused before any call to the licence server.
        await app.OnUi(() => register.ActivateWithKeyCommand.ExecuteAsync(null));
        Assert.Equal("❌ Please enter a license key.", register.StatusMessage);

        app.OnUi(() => register.LicenseKey = "ABCD-1234");
        await app.OnUi(() => register.ActivateWithKeyCommand.ExecuteAsync(null));
        // A refused key leaves trial mode on and the user on the same screen.
        Assert.Equal("❌ The licence server refused the key.", register.StatusMessage);
        Assert.False(register.IsSuccess);
        Assert.True(app.Get<IAppSession>().IsTrialMode);
        Assert.Same(register, shell.CurrentViewModel);
    }

    [Fact]
    public async Task SetupSave_UpdatesTheSettingsInMemoryAndTheUsersFileCopiedFromTheShippedOne()
    {
        using var app = new TestApp();
        var save = app.Get<IGeneralSettingsLocalSaveService>();

        await save.SaveFullSetupAsync(mainDb: "main-cs", posSystemDb: "till-cs", lang: "it-IT", curr: "EUR",
            locationName: "Bar", pib: "222", isMainServer: false, setupDone: true);
        // The second call must flip only SetupCompleted, both in memory and in the file.
        await save.SetSetupCompletedAsync(false);

        Assert.Equal(("main-cs", "till-cs", "Bar", false), (app.Settings.MainAppDbConnectionString,
            app.Settings.POSSystemDbConnectionString, app.Settings.LocationName, app.Settings.SetupCompleted));
        var file = JObject.Parse(File.ReadAllText(Path.Combine(CompositionRoot.AppDataFolder, "appsettings.json")));
        Assert.Equal("till-cs", (string?)file["ConnectionStrings"]?["POSSystemDb"]);
        Assert.Equal("222", (string?)file["ApplicationSettings"]?["TaxId"]);
        Assert.False((bool?)file["ApplicationSettings"]?["SetupCompleted"]);
        // ReceiptsFolder was not passed to the save, yet it is in the user file.
        Assert.Equal("Receipts", (string?)file["ApplicationSettings"]?["ReceiptsFolder"]);
    }

    [Fact]
    public void TillConfig_ReadsServerAndDatabaseFromTheFirstIni_AndIsNullWhenSomethingIsMissing()
    {
        // The private static FolderPath field is read by reflection, so renaming it makes this
        // line throw.
        var folder = (string)typeof(PosSystemConfigReader).GetField("FolderPath", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        var reader = new PosSystemConfigReader();
        try
        {
            // Nothing is read when the folder is missing, when it is empty, and when the ini lacks
            // the Baza key.
            Assert.Null(reader.TryRead());
            Directory.CreateDirectory(folder);
            Assert.Null(reader.TryRead());
            File.WriteAllLines(Path.Combine(folder, "till.ini"), ["[Connection]", @"SQLServer=.\SQLEXPRESS", "Baza=TillDb"]);
            Assert.Equal((@".\SQLEXPRESS", "TillDb"), reader.TryRead());
            File.WriteAllLines(Path.Combine(folder, "till.ini"), ["[Connection]", @"SQLServer=.\SQLEXPRESS"]);
            Assert.Null(reader.TryRead());
        }
        finally
        {
            // The folder is deleted with its contents, so later runs again start without any till
            // config.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task DatabaseTime_IsTheDatabaseUtcClockInCentralEuropeanTime()
    {
        using var app = new TestApp();
        await app.InitializeDatabasesAsync();

        var time = await app.Get<ITimeService>().GetUtcNow();

        // The database clock, read as UTC and shown in Central European time, must be within 5
        // seconds of the test machine's clock converted the same way.
        var expected = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"));
        Assert.InRange((expected - time).TotalSeconds, -5, 5);
    }
}
