/*
 * Serves as a base for tree view-model objects. Notify raises PropertyChanged for the calling
 * member's name. The constructor stores either the current thread's dispatcher or one passed in.
 * The dispose pattern releases a private SafeHandle once, and only on an explicit Dispose call.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RENTERIX.PL.ViewModels
{
    public abstract class BaseTree : INotifyPropertyChanged, IDisposable
    {
        protected Dispatcher dispatcher;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Notify([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local so that a subscriber leaving between the null check
            // and the call cannot make it null.
            var pc = PropertyChanged;
            if (pc != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                pc(this, e);
            }
        }
        [Conditional("Debug")]
        protected void ConfirmOnUIThread()
        {
        }

        // To detect redundant calls
        private bool _disposed = false;

        // Instantiate a SafeHandle instance.
        private System.Runtime.InteropServices.SafeHandle _safeHandle =
                new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);

        public BaseTree()
        {
            // CurrentDispatcher belongs to the constructing thread, so an object built off the UI
            // thread binds to that thread.
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }

        public BaseTree(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the handle is disposed at most once.
            if (_disposed)
                return; // skip if already called.

            // This is true only when called from Dispose(), which is the only time managed objects
            // are released.
            if (disposing)
            {
                // Dispose managed state (managed objects).
                _safeHandle.Dispose();

            }

            _disposed = true;
        }

        private async Task UIAsync(Action act)
        {
            // InvokeAsync queues act on the dispatcher's thread, and the await finishes after act
            // has run.
            await dispatcher.InvokeAsync(() =>
            {
                act();
            });
        }
    }
}
