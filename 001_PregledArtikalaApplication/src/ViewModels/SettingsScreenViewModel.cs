/*
 * Loads saved language, currency, printer and receipt settings into bindable properties, and fills
 * a list of the printers installed on this machine. On save, it writes the printer and receipt
 * values through the settings repository and the language and currency through the general
 * settings service, then switches the UI culture. The constructor captures the current
 * synchronization context and then starts loading without awaiting it. Stored settings load before
 * printers because choosing the selected printer depends on the saved printer name. Printers are
 * read on a worker thread, and the list changes are posted back to the captured context.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.LocalisationService;
using PregledArtikala.Application.Interfaces.SettingsService;
using PregledArtikala.Application.Repositories.Settings;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.DTO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace PregledArtikala.Application.ViewModels
{
    /// <summary>
    /// Settings view model.
    /// Handles printer, receipt, language, and currency configuration.
    /// </summary>    
    [SupportedOSPlatform("windows")]
    public partial class SettingsScreenViewModel : ViewModelBase
    {
        #region Supported Culture/Currency Options
        private const string DefaultLanguageDisplay = "English";
        private const string DefaultCultureCode = "en-US";
        private const string DefaultCurrency = "EUR";

        /// <summary>
        /// Keys are display names compared case-insensitively, and values are culture codes; both
        /// conversion helpers read this map, so a new language also needs an entry in the Languages
        /// list.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageCultureMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                [DefaultLanguageDisplay] = DefaultCultureCode,
                ["Italian"] = "it-IT"
            };
        #endregion

        #region Dependencies
        private readonly ILogger<SettingsScreenViewModel> _logger;
        private readonly IAppSettingsRepository _settingsRepository;
        private readonly IGeneralSettingsLocalSaveService _generalSettingsService;
        private readonly IDatabaseConnectionSettings _dbSettings;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// This stays null when the view model is built on a thread with no synchronization
        /// context, and PostToUI then runs actions inline.
        /// </summary>
        private readonly SynchronizationContext? _uiContext;
        #endregion

        #region Observable Properties – Printer

        [ObservableProperty]
        private string? currentSavedPrinterName;

        [ObservableProperty]
        private int currentPaperWidth;

        [ObservableProperty]
        private string? selectedPrinter;

        /// <summary>
        /// Gets the collection of printers installed on the current machine.
        /// </summary>
        public ObservableCollection<string> PrintersList { get; } = [];

        #endregion

        #region Observable Properties – Receipt

        [ObservableProperty]
        private string footerText;

        [ObservableProperty]
        private string headerText;

        [ObservableProperty]
        private string itemsHeaderName;

        [ObservableProperty]
        private bool isLoadingPrinters;

        [ObservableProperty]
        private bool is58mm;

        /// <summary>
        /// Defaults to true so that a missing settings record shows 80 mm, which matches what a
        /// save writes whenever Is58mm is false.
        /// </summary>
        [ObservableProperty]
        private bool is80mm = true;

        #endregion

        #region Observable Properties – Localization

        [ObservableProperty]
        private List<string> languages = [DefaultLanguageDisplay, "Italian"];

        [ObservableProperty]
        private string selectedLanguage = DefaultLanguageDisplay;

        /// <summary>
        /// Holds only the default currency, so any other stored currency is replaced by the default
        /// when loading.
        /// </summary>
        [ObservableProperty]
        private List<string> currencies = [DefaultCurrency];

        [ObservableProperty]
        private string selectedCurrency = DefaultCurrency;
        #endregion

        #region Constructor
        public SettingsScreenViewModel(
            IAppSettingsRepository settingsRepository,
            IDatabaseConnectionSettings dbSettings,
            IGeneralSettingsLocalSaveService generalSettingsService,
            ILocalizationService localizationService,
            ILogger<SettingsScreenViewModel> logger)
        {
            _logger = logger;
            _settingsRepository = settingsRepository;
            _dbSettings = dbSettings;
            _generalSettingsService = generalSettingsService;
            _localizationService = localizationService;
            // This must be captured here, on the constructing thread, because the later
            // printer-list updates are posted to it.
            _uiContext = SynchronizationContext.Current;
            // The returned task is not awaited, so the constructor returns while loading
            // continues, and properties fill in as each await completes.
            InitializeAsync();
        }
        #endregion

        #region Initialization
        private async Task InitializeAsync()
        {
            // Settings load first because LoadPrintersAsync picks SelectedPrinter from
            // CurrentSavedPrinterName.
            await LoadCurrentSettingsAsync();
            await LoadPrintersAsync();
        }

        private async Task LoadCurrentSettingsAsync()
        {
            // Language / currency
            SelectedLanguage = ToDisplayLanguage(_dbSettings.Language);
            string savedCurrency = _dbSettings.Currency;
            SelectedCurrency = Currencies.Contains(savedCurrency)
                ? savedCurrency
                : DefaultCurrency;

            // Printer / receipt – fresh from DB
            try
            {
                var saved = await _settingsRepository.GetAsync();
                // A null result leaves every printer and receipt property at its default,
                // including 80 mm.
                if (saved is not null)
                {
                    CurrentSavedPrinterName = saved.PrinterName;
                    CurrentPaperWidth = saved.PaperWidthMm;
                    FooterText = saved.FooterText;
                    HeaderText = saved.HeaderText;
                    ItemsHeaderName = saved.ItemsHeaderName;
                    // A stored width other than 58 or 80, such as 76, leaves both flags false; a
                    // later save then writes 80, because only Is58mm is checked.
                    Is58mm = saved.PaperWidthMm == 58;
                    Is80mm = saved.PaperWidthMm == 80;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load DB settings.");
                // This text is not empty, so LoadPrintersAsync treats it like a saved name that is
                // not installed: it inserts it at the top of the list and selects it.
                CurrentSavedPrinterName = "Not configured";
            }
        }

        private async Task LoadPrintersAsync()
        {
            try
            {
                IsLoadingPrinters = true;
                // Enumerating installed printers can be slow, so it runs on the thread pool and
                // only the finished list comes back.
                var installedPrinters = await Task.Run(() =>
                    PrinterSettings.InstalledPrinters.Cast<string>().ToList());
                // PrintersList is bound by the view, so it is cleared and refilled on the captured
                // context rather than on whatever thread resumed after the await.
                PostToUI(() =>
                {
                    PrintersList.Clear();
                    foreach (var printer in installedPrinters)
                    {
                        PrintersList.Add(printer);
                    }

                    if (!string.IsNullOrEmpty(CurrentSavedPrinterName))
                    {
                        if (PrintersList.Contains(CurrentSavedPrinterName))
                        {
                            SelectedPrinter = CurrentSavedPrinterName;
                        }
                        else
                        {
                            // Printer from DB seed is not installed on this PC.
                            // Insert it as a placeholder so the user can still see it.
                            PrintersList.Insert(0, CurrentSavedPrinterName);
                            // Selecting the placeholder means that saving without changing the
                            // printer writes the same name back.
                            SelectedPrinter = CurrentSavedPrinterName;
                            _logger.LogWarning(
                                "Seeded printer {Printer} is not installed on this PC.",
                                CurrentSavedPrinterName);
                        }
                    }
                    else
                    {
                        // With no printers installed this sets null, and SavePrinterSettingsAsync
                        // then skips the printer save and reports false.
                        SelectedPrinter = PrintersList.FirstOrDefault()!;
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load printers.");
            }
            finally
            {
                IsLoadingPrinters = false;
            }
        }

        #endregion

        #region Commands
        [RelayCommand]
        private async Task SaveAsync()
        {
            try
            {
                // IsBusy comes from the base class and is reset in the finally block, even if a
                // save step throws.
                IsBusy = true;

                // Each helper catches its own errors and returns false, so the general settings
                // save still runs after a failed printer save.
                bool printerSaved = await SavePrinterSettingsAsync();
                bool generalSaved = await SaveGeneralSettingsAsync();

                LogSaveResult(printerSaved, generalSaved);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region Save Helpers
        private async Task<bool> SavePrinterSettingsAsync()
        {
            // With no printer selected nothing is written, and the result is logged as a printer
            // failure.
            if (string.IsNullOrWhiteSpace(SelectedPrinter))
                return false;

            try
            {
                // The paper width is taken only from Is58mm: 58 when it is set, otherwise 80.
                var settings = new SettingsDTO
                {
                    PrinterName = SelectedPrinter,
                    PaperWidthMm = Is58mm ? 58 : 80,
                    FooterText = FooterText,
                    HeaderText = HeaderText,
                    ItemsHeaderName = ItemsHeaderName
                };

                await _settingsRepository.SaveAsync(settings);
                // The "current" values are updated only after the repository call returns without
                // throwing.
                CurrentSavedPrinterName = settings.PrinterName;
                CurrentPaperWidth = settings.PaperWidthMm;
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Printer settings save failed.");
                return false;
            }
        }

        private async Task<bool> SaveGeneralSettingsAsync()
        {
            try
            {
                // For example, "Italian" gives "it-IT", and an empty or unknown name gives
                // "en-US".
                string cultureCode = ToCultureCode(SelectedLanguage);
                string currency = string.IsNullOrWhiteSpace(SelectedCurrency)
                    ? DefaultCurrency
                    : SelectedCurrency;

                // The UI culture changes only after this persist call succeeds; if it throws, the
                // active language stays as it was.
                await _generalSettingsService.UpdateLanguageAndCurrencyAsync(cultureCode, currency);

                // Switch the active UI culture immediately
                _localizationService.SetLanguage(cultureCode);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "General settings save failed.");
                return false;
            }
        }

        /// <summary>
        /// Marshals <paramref name="action"/> to the UI thread captured at construction.
        /// Falls back to an inline call when no context was available.
        /// </summary>
        private void PostToUI(Action action)
        {
            // Post queues the action and returns at once, so the caller does not wait for the
            // action to run.
            if (_uiContext is not null)
                _uiContext.Post(_ => action(), null);
            else
                action();
        }

        /// <summary>
        /// Converts a culture code (e.g., "en-US") to display name (e.g., "English").
        /// </summary>
        private static string ToDisplayLanguage(string cultureCode)
        {
            if (string.IsNullOrWhiteSpace(cultureCode))
                return DefaultLanguageDisplay;

            // The map is keyed by display name, so finding a culture code needs a linear scan of
            // its values.
            foreach (var (display, culture) in LanguageCultureMap)
            {
                if (string.Equals(culture, cultureCode, StringComparison.OrdinalIgnoreCase))
                    return display;
            }

            return DefaultLanguageDisplay;
        }

        /// <summary>
        /// Converts a display name (e.g., "English") to culture code (e.g., "en-US").
        /// </summary>
        private static string ToCultureCode(string displayLanguage)
        {
            // The dictionary's comparer makes the lookup case-insensitive, so "italian" also gives
            // "it-IT".
            return !string.IsNullOrWhiteSpace(displayLanguage) && LanguageCultureMap.TryGetValue(displayLanguage, out string? culture)
                ? culture
                : DefaultCultureCode;
        }

        private void LogSaveResult(bool printerOk, bool generalOk)
        {
            // The discard arm covers the remaining case, where the printer save succeeded and the
            // general save failed.
            string msg = (printerOk, generalOk) switch
            {
                (true, true) => "All settings saved successfully.",
                (false, false) => "Failed to save any settings.",
                (false, true) => "Printer settings failed to save.",
                _ => "Language/currency settings failed to save."
            };

            _logger.LogInformation(msg);
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Holds no resources of its own, so disposal goes straight to the base class.
        /// </summary>
        public override void Dispose() => base.Dispose();
        #endregion
    }
}
