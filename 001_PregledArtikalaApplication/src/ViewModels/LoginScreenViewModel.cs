/*
 * Drives a password login screen and shows license expiry text that is loaded asynchronously from
 * the license service when the view model is created. A confirmed password is looked up in the
 * users repository. On a match, the user is stored in the session service and the success callback
 * supplied by the caller is invoked. Wrong or empty input, or an exception, is reported through
 * the alert service. Dispose drops the callback and the entered password.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.Services.Licensing;
using PregledArtikala.Application.ViewModels.Base;
using System;
using System.Threading.Tasks;

namespace PregledArtikala.Application.ViewModels
{
    public partial class LoginScreenViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string enteredPassword;

        [ObservableProperty]
        private bool isLoginMode;
        private readonly IAlertService _alertService;
        private readonly ILocalUsersRepository _usersRepository;
        private readonly IUserSessionService _userSessionService;
        private readonly ILicenseService _licenseService;
        private readonly ILogger<LoginScreenViewModel> _logger;
        /// <summary>
        /// Supplied by the caller and run after a successful login. It is set to null in Dispose,
        /// and the null-conditional call then skips it.
        /// </summary>
        private Action _loginSuccessCallback;

        public LoginScreenViewModel(
            Action loginSuccessCallback,
            IAlertService alertService,
            ILocalUsersRepository usersRepository,
            IUserSessionService userSessionService,
            ILicenseService licenseService,
            ILogger<LoginScreenViewModel> logger)
        {
            _loginSuccessCallback = loginSuccessCallback;
            _alertService = alertService;
            _usersRepository = usersRepository;
            _userSessionService = userSessionService;
            _licenseService = licenseService;
            _logger = logger;

            // The screen opens in login mode. CancelLogin turns it off and ToggleLoginMode only
            // ever turns it back on.
            IsLoginMode = true;
            // Not awaited. Until it finishes, LicenseExpiryInfo keeps its initial "Checking
            // license..." text.
            _ = LoadLicenseInfoAsync();
        }

        private async Task LoadLicenseInfoAsync()
        {
            var info = await _licenseService.GetLocalLicenseInfoAsync();

            if (info != null)
            {
                // UI samo prikazuje stvarni status

                LicenseExpiryInfo = info.IsTrial
                    ? $"TRIAL Expires: {info.ExpiryDate.ToLocalTime():dd.MM.yyyy HH:mm}"
                    : $"Valid until: {info.ExpiryDate.ToLocalTime():dd.MM.yyyy HH:mm}";
            }
            else
            {
                // No local license info leaves the text empty rather than showing the initial
                // placeholder.
                LicenseExpiryInfo = "";
            }
        }

        [RelayCommand]
        void ToggleLoginMode()
        {
            IsLoginMode = true;
        }

        [RelayCommand]
        void CancelLogin()
        {
            IsLoginMode = false;
            // Clears the typed password when leaving login mode, so it is not kept in memory.
            EnteredPassword = null;
        }

        [RelayCommand]
        async Task ConfirmLogin()
        {
            // Empty or whitespace input is rejected before the repository is queried.
            if (string.IsNullOrWhiteSpace(EnteredPassword))
            {
                _alertService.ShowAlert("Please enter password.");
                return;
            }

            try
            {
                // The user is identified by the password alone, with no separate username entered.
                var user = await _usersRepository.GetUserByPasswordAsync(EnteredPassword);

                if (user == null)
                {
                    _alertService.ShowAlert("Wrong password, please try again.");
                    // Clearing the field after a miss lets the next attempt start fresh.
                    EnteredPassword = null;
                    return;
                }

                _logger.LogInformation(
                    "[AUTH] User logged in: {Username} (Level: {Level})",
                    user.Username, user.Level);

                EnteredPassword = null;
                // The session user is set before the callback, so code run by the callback can
                // read CurrentUser.
                _userSessionService.CurrentUser = user;

                _loginSuccessCallback?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[AUTH] Login failed");
                // Repository failures are logged and the exception message is shown to the user.
                // The entered password is left in place.
                _alertService.ShowAlert("Greška prilikom prijave: " + ex.Message);
            }
        }

        public override void Dispose()
        {
            // Releases the caller's callback and the password before the base cleanup.
            _loginSuccessCallback = null;
            EnteredPassword = null;
            base.Dispose();
        }

        [ObservableProperty]
        private string licenseExpiryInfo = "Checking license..."; 
    }

}
