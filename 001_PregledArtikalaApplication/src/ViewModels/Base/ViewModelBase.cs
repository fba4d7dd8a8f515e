using CommunityToolkit.Mvvm.ComponentModel;

namespace PregledArtikala.Application.ViewModels.Base
{
    /// <summary>
    /// Base of every view model: property change notification, a busy flag, and a Dispose that
    /// each screen overrides to undo what its constructor started.
    /// </summary>
    public partial class ViewModelBase : ObservableObject, IDisposable
    {
        [ObservableProperty]
        private bool _isBusy;

        public virtual void Dispose()
        {
        }
    }
}
