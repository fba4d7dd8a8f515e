/*
 * Drives the license activation screen: it reads the machine's hardware fingerprint when built,
 * shows a shortened form of it, and takes a license key from the user. Activation sends the
 * trimmed key and the fingerprint to the license service. On a RegisteredValid result it marks the
 * session as not trial, runs the caller's success callback, waits briefly and then replaces the
 * current view with a new items screen. Failures are logged and their message is shown in
 * StatusMessage.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Factories.ItemsScreenViewModelFactory;
using PregledArtikala.Application.Navigation;
using PregledArtikala.Application.Services.Licensing;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.Models.LicenceModels;

namespace PregledArtikala.Application.ViewModels;
public partial class RegisterHwIdViewModel : ViewModelBase
{
    private readonly ILicenseService _licenseService;
    private readonly IHardwareFingerprintService _hardwareFingerprintService;
    private readonly IAppSession _appSession;
    private readonly ILogger<RegisterHwIdViewModel> _logger;
    private readonly NavigationStore _navigationStore;
    private readonly IItemsScreenViewModelFactory _itemsScreenViewModelFactory;
    /// <summary>
    /// Run once after a successful activation and may be null, as the call uses a null-conditional
    /// invoke.
    /// </summary>
    private readonly Action _onRegistrationSuccess;

    [ObservableProperty]
    private string _hardwareId = string.Empty;

    [ObservableProperty]
    private string _maskedHardwareId = string.Empty;

    [ObservableProperty]
    private string _licenseKey = string.Empty;

    [ObservableProperty]
    private string _statusMessage = "Enter your License Key to activate.";

    [ObservableProperty]
    private bool _isSuccess;

    public RegisterHwIdViewModel(
        ILicenseService licenseService,
        IHardwareFingerprintService hardwareFingerprintService,
        IAppSession appSession,
        NavigationStore navigationStore,
        IItemsScreenViewModelFactory itemsScreenViewModelFactory,
        Action onRegistrationSuccess,
        ILogger<RegisterHwIdViewModel> logger)
    {
        _licenseService = licenseService;
        _hardwareFingerprintService = hardwareFingerprintService;
        _appSession = appSession;
        _navigationStore = navigationStore;
        _itemsScreenViewModelFactory = itemsScreenViewModelFactory;
        _onRegistrationSuccess = onRegistrationSuccess;
        _logger = logger;

        
        // The fingerprint is read once, here; for example ABCDEFGH1234 shows as ABCDEFGH followed
        // by eight dots, while ids of eight or fewer characters show unchanged.
        HardwareId = _hardwareFingerprintService.GetFingerprint();
        // Mask display HWID - show only first 8 chars
        MaskedHardwareId = HardwareId.Length > 8 ? HardwareId.Substring(0, 8) + "••••••••" : HardwareId;
    }

    [RelayCommand]
    private async Task ActivateWithKeyAsync()
    {
        // A blank or whitespace-only key returns before IsBusy is set or the service is called.
        if (string.IsNullOrWhiteSpace(LicenseKey))
        {
            StatusMessage = "❌ Please enter a license key.";
            return;
        }

        try
        {
            IsBusy = true;
            StatusMessage = "🔄 Activating license...";

            var state = await _licenseService.ActivateWithKeyAsync(LicenseKey.Trim(), HardwareId);
            if (state == LicenseState.RegisteredValid)
            {
                StatusMessage = "✅ License activated successfully!";
                IsSuccess = true;
                // IsBusy stays true through the 1.5-second delay, so the success message stays
                // visible until navigation.
                _appSession.SetTrialStatus(false);
                _onRegistrationSuccess?.Invoke();
                await Task.Delay(1500);
                NavigateBack();
            }
        }
        catch (Exception ex)
        {
            // Catches exceptions from the service, the callback and navigation alike.
            _logger.LogError(ex, "[LICENSE] Activation failed");
            StatusMessage = $"❌ {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void NavigateBack()
    {
        // Each call builds a fresh items screen view model from the factory.
        _navigationStore.CurrentViewModel = _itemsScreenViewModelFactory.CreateItemsScreenViewModel();
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
