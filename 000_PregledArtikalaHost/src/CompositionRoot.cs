using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Factories.HomeScreenViewModelFactory;
using PregledArtikala.Application.Factories.ItemsScreenViewModelFactory;
using PregledArtikala.Application.Factories.OpenTablesDetailsScreenViewModelFactory;
using PregledArtikala.Application.Factories.OpenTablesScreenViewModelFactory;
using PregledArtikala.Application.Factories.OrderDetailsScreenViewModelFactory;
using PregledArtikala.Application.Factories.OrdersScreenViewModelFactory;
using PregledArtikala.Application.Factories.RegisterHwIdViewModelFactory;
using PregledArtikala.Application.Factories.SettingsScreenViewModelFactory;
using PregledArtikala.Application.Factories.ShellScreenViewModelFactory;
using PregledArtikala.Application.Factories.TotalScreenViewModelFactory;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.LocalisationService;
using PregledArtikala.Application.Interfaces.Printing;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Application.Navigation;
using PregledArtikala.Application.Services.Licensing;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Data.DIConfigurations;
using PregledArtikala.Data.Services;
using PregledArtikala.Data.Services.SettingsService;
using PregledArtikala.Host.Factories;
using PregledArtikala.Host.Services;
using PregledArtikala.Host.Stubs;

namespace PregledArtikala.Host
{
    public static class CompositionRoot
    {
        /// <summary>
        /// The folder of the user's settings file, the one GeneralSettingsLocalSaveService writes.
        /// </summary>
        public static string AppDataFolder =>
            Path.GetDirectoryName(new GeneralSettingsLocalSaveService(new DatabaseConnectionSettings()).SettingsFilePath)!;

        /// <summary>
        /// The user's appsettings.json when it exists, else the one shipped next to the program.
        /// </summary>
        public static DatabaseConnectionSettings LoadSettings()
        {
            var userFile = Path.Combine(AppDataFolder, "appsettings.json");
            return DatabaseConnectionSettings.Load(File.Exists(userFile)
                ? userFile
                : Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        }

        public static IServiceCollection AddPregledArtikala(this IServiceCollection services, DatabaseConnectionSettings settings)
        {
            services.AddLogging(builder => builder.AddSimpleConsole(o => o.SingleLine = true)
                .AddFilter("Microsoft", LogLevel.Warning));
            services.Configure<Microsoft.Extensions.Logging.Console.ConsoleLoggerOptions>(o => o.LogToStandardErrorThreshold = LogLevel.Trace);

            services.AddSingleton<IDatabaseConnectionSettings>(settings);
            services.AddDataAccess();
            services.AddSingleton<ITimeService, SqlTimeService>();

            services.AddSingleton<IUserSessionService, UserSessionService>();
            services.AddSingleton<IAppSession, AppSession>();
            services.AddSingleton<ILocalizationService, LocalizationService>();
            services.AddSingleton<IHardwareFingerprintService, HardwareFingerprintService>();
            services.AddSingleton<NavigationStore>();

            services.AddSingleton<ILoginScreenViewModelFactory, LoginScreenViewModelFactory>();
            services.AddSingleton<IShellScreenViewModelFactory, ShellScreenViewModelFactory>();
            services.AddSingleton<IItemsScreenViewModelFactory, ItemsScreenViewModelFactory>();
            services.AddSingleton<IOpenTablesScreenViewModelFactory, OpenTablesScreenViewModelFactory>();
            services.AddSingleton<IOpenTableDetailsScreenViewModelFactory, OpenTableDetailsScreenViewModelFactory>();
            services.AddSingleton<IOrdersScreenViewModelFactory, OrdersScreenViewModelFactory>();
            services.AddSingleton<IOrderDetailsScreenViewModelFactory, OrderDetailsScreenViewModelFactory>();
            services.AddSingleton<ITotalScreenViewModelFactory, TotalScreenViewModelFactory>();
            services.AddSingleton<ISettingsScreenViewModelFactory, SettingsScreenViewModelFactory>();
            services.AddSingleton<IRegisterHwIdViewModelFactory, RegisterHwIdViewModelFactory>();
            services.AddTransient<MainScreenViewModel>();

            // Stand-ins for the WPF views, the receipt printer and the licence server.
            services.AddSingleton<ConsoleViewHost>();
            services.AddSingleton<IAlertService>(sp => sp.GetRequiredService<ConsoleViewHost>());
            services.AddSingleton<IReceiptPrinter>(new TextReceiptPrinter(Path.Combine(AppDataFolder, settings.ReceiptsFolder)));
            services.AddSingleton<ILicenseService, RefusingLicenseService>();
            return services;
        }
    }
}
