// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): WaitCursor.
// Hands on to WPF's Mouse.OverrideCursor: Cursors.Wait while the object lives, the previous
// override back on Dispose. The cursor belongs to the UI thread, so both steps run on the
// application's dispatcher (directly on the UI thread, queued in order from a worker thread).
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace OOSoftware.Shared.Lib.UI.Support
{
    public sealed class WaitCursor : IDisposable
    {
        private readonly Dispatcher _dispatcher;
        private Cursor _previous;
        private bool _disposed;

        public WaitCursor()
        {
            // Without a running WPF application there is no cursor to change.
            _dispatcher = Application.Current?.Dispatcher;
            Run(() =>
            {
                _previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            });
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            Run(() => Mouse.OverrideCursor = _previous);
        }

        private void Run(Action action)
        {
            if (_dispatcher == null || _dispatcher.HasShutdownStarted)
                return;

            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.BeginInvoke(action);
        }
    }
}
