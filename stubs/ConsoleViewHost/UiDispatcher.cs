// Stand-in for the WPF dispatcher: one UI thread that runs what is posted to it, in order, with
// this SynchronizationContext installed, so view models capture it as they would the dispatcher.
using System.Collections.Concurrent;

namespace PregledArtikala.Host.Stubs
{
    public sealed class UiDispatcher : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new();
        private readonly Thread _thread;

        public UiDispatcher()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine($"[UI] {ex}"); }
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object? state)
        {
            try { _queue.Add(() => d(state)); }
            catch (InvalidOperationException) { }
        }

        /// <summary>Runs func on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { result.SetResult(func()); }
                catch (Exception ex) { result.SetException(ex); }
            }, null);
            return result.Task.GetAwaiter().GetResult();
        }

        public void Dispose() => _queue.CompleteAdding();
    }
}
