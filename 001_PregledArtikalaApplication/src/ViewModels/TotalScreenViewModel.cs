using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Interfaces.UserSessionService;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.DTO;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace PregledArtikala.Application.ViewModels
{
    /// <summary>
    /// Backs the printed-table total screen.
    /// </summary>    
    public partial class TotalScreenViewModel : ViewModelBase
    {
        #region Dependencies
        private readonly ILocalTotalRepository _totalRepository;
        private readonly IUserSessionService _userSessionService;
        private readonly ILogger<TotalScreenViewModel> _logger;
        #endregion

        #region Observable Properties
        public ObservableCollection<PrintedTableTotalDto> Totals { get; } = [];

        public bool HasNoTotals => Totals.Count == 0;
        #endregion

        #region Constructor
        public TotalScreenViewModel(
            ILocalTotalRepository totalRepository,
            IUserSessionService userSessionService,
            ILogger<TotalScreenViewModel> logger)
        {
            _totalRepository = totalRepository;
            _userSessionService = userSessionService;
            _logger = logger;
            // This is not awaited; the first load starts at construction, through the command so
            // that the view cannot start a second, overlapping load, and logs its own failures.
            LoadCommand.Execute(null);
        }
        #endregion

        #region Commands

        [RelayCommand]
        public async Task LoadAsync()
        {
            try
            {
                IsBusy = true;
                // The list is cleared before fetching, so a failed load leaves it empty rather
                // than showing stale totals.
                Totals.Clear();

                // Admins pass no user name so that every user's totals are listed. Other users are
                // limited to their own display name.
                string? userName = _userSessionService.IsAdmin ? null : _userSessionService.DisplayName;

                var totals = await _totalRepository.GetPrintedTableTotalsAsync(userName, CancellationToken.None);
                foreach (var item in totals)
                {
                    Totals.Add(item);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[TOTALS] Failed to load totals");
            }
            finally
            {
                // HasNoTotals is derived from Totals, and collection changes do not raise it, so
                // it is announced when the load ends, also after a failed one that left it empty.
                OnPropertyChanged(nameof(HasNoTotals));
                IsBusy = false;
            }
        }

        public override void Dispose() => base.Dispose();

        #endregion
    }
}
