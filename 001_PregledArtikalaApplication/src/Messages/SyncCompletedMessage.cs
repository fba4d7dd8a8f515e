namespace PregledArtikala.Application.Messages
{
    /// <summary>
    /// Sent through WeakReferenceMessenger.Default when a sync round has completed, so the screens
    /// that show synced data reload.
    /// </summary>
    public class SyncCompletedMessage
    {
    }
}
