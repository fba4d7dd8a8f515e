using Microsoft.Extensions.DependencyInjection;
using PregledArtikala.Application.Interfaces.Initialization;
using PregledArtikala.Application.Interfaces.LocalisationService;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Host;
using PregledArtikala.Host.Stubs;

var settings = CompositionRoot.LoadSettings();
using var services = new ServiceCollection().AddPregledArtikala(settings).BuildServiceProvider();
services.GetRequiredService<ILocalizationService>().SetLanguage(settings.Language);
var viewHost = services.GetRequiredService<ConsoleViewHost>();

try
{
    await services.GetRequiredService<IMainDbInitializer>()
        .EnsureCreatedOrAttachedAsync(null, Path.Combine(CompositionRoot.AppDataFolder, "Database"));
    await services.GetRequiredService<IPosSystemMigrationService>().ApplyMigrationsAsync();
}
catch (Exception ex)
{
    viewHost.ShowFatalErrorAndTerminate($"Database Connection Failed: {ex.Message}");
}

return viewHost.Run(() => services.GetRequiredService<MainScreenViewModel>(), Console.In);
