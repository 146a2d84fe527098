/*
 * Runs caller actions inside Revit's API context through one ExternalEvent and gives each call a
 * Task that completes when the handler has run. Run installs a callback on the shared handler and
 * raises the event; the handler's Execute invokes it and fires EventCompleted, which settles the
 * pending task. If an earlier Run is still pending, its callback is chained in front of the new
 * one, so one execution serves both in call order.
 */
using Autodesk.Revit.UI;

namespace FENLARIA.DL.Helpers
{
    public class ExternalEventRunner : IExternalEventRunner
    {
        private readonly EventHandler _handler;
        private readonly ExternalEvent _externalEvent;
        /// <summary>
        /// Task source of the latest Run, replaced on every call; OnEventCompleted settles
        /// whichever source is current when the handler finishes.
        /// </summary>
        private TaskCompletionSource<object> _tcs;

        public ExternalEventRunner()
        {
            _handler = new EventHandler();
            _handler.EventCompleted += OnEventCompleted;
            _externalEvent = ExternalEvent.Create(_handler);
        }

        public Task Run(Action<UIApplication> act)
        {
            var previousTcs = _tcs;
            // The old callback is chained only while its task is still open, so already settled
            // work never runs twice.
            var previous = previousTcs != null && !previousTcs.Task.IsCompleted ? _handler.CallBack : null;
            _tcs = new();
            _handler.CallBack = app =>
            {
                if (previous != null)
                {
                    try
                    {
                        // Settling the earlier task here is needed because OnEventCompleted only
                        // sees the newest source; a failure is caught so the new action still
                        // runs.
                        previousTcs.TrySetResult(previous(app));
                    }
                    catch (Exception ex)
                    {
                        previousTcs.TrySetException(ex);
                    }
                }
                act(app);
                // The task result is always a fresh object, never a value from act.
                return new();
            };

            _externalEvent.Raise();
            return _tcs.Task;
        }

        private void OnEventCompleted(object sender, object e)
        {
            // Exception is reset at the start of each Execute, so it reflects only the latest run.
            if (_handler.Exception == null)
                _tcs.TrySetResult(e);
            else
                _tcs.TrySetException(_handler.Exception);
        }

        private class EventHandler : IExternalEventHandler
        {
            private Func<UIApplication, object> _callBack;
            private EventHandler<object> _eventCompleted;
            private Exception _exception;

            public event EventHandler<object> EventCompleted
            {
                add => _eventCompleted = (EventHandler<object>)Delegate.Combine(_eventCompleted, value);
                remove => _eventCompleted = (EventHandler<object>)Delegate.Remove(_eventCompleted, value);
            }

            public Func<UIApplication, object> CallBack
            {
                get => _callBack;
                set => _callBack = value ?? throw new ArgumentNullException();
            }

            public Exception Exception
            {
                get => _exception;
                private set => _exception = value;
            }

            public void Execute(UIApplication app)
            {
                object result = null;
                // Cleared first so an earlier failure cannot fault a later task.
                Exception = null;
                try
                {
                    result = CallBack(app);
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }

                // Raised on success and on failure alike, so every awaited task settles.
                _eventCompleted?.Invoke(this, result);
            }

            public string GetName()
            {
                return GetType().Name;
            }
        }
    }
}
