/*
 * Base class for view models that raises property-change notifications and holds a dispatcher,
 * either the constructing thread's or one passed in, for running work on that thread. Disposal
 * follows the standard pattern, where a flag makes repeat calls do nothing and only an explicit
 * Dispose releases the wrapped handle.
 */
#pragma warning disable CA1416
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;

namespace RENTERIX.PL.ViewModels
{
    public abstract class BaseTree : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, the calling property's name is filled in, so a setter can simply call
        /// Notify().
        /// </summary>
        protected virtual void Notify([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new (propertyName));

        protected Dispatcher dispatcher;

        /// <summary>
        /// Calls are kept only when the symbol Debug, with that exact case, is defined.
        /// </summary>
        [Conditional("Debug")]
        protected void ConfirmOnUIThread()
        {
        }

        [Conditional("Debug")]
        private void Confirm(string message)
        {
        }

        public BaseTree()
        {
            // Captures the dispatcher of whichever thread constructs the object.
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public BaseTree(System.Windows.Threading.Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        private async Task InvokeIfRequired(Action act)
        {
            // Queues act onto the dispatcher's thread; the task completes after it runs.
            await dispatcher.InvokeAsync(() => act());
        }

        #region IDisposable Support

        //Flag: To identify redundant calls
        private bool disposedValue = false;

        //A wrapped unmanaged resource
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            // Only an explicit Dispose reaches the handle; with disposing false it is left alone.
            if (disposing)
                // Dispose the wrapped resource
                handle.Dispose();

            disposedValue = true;
        }

        #endregion IDisposable Support
    }
}
