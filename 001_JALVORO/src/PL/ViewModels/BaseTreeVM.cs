/*
 * Two identical abstract bases over BaseTree, each filling the inherited dispatcher field with the
 * constructing thread's dispatcher or with one the caller supplies.
 */
using System.Windows.Threading;
using RENTERIX.DL.Models;

namespace RENTERIX.PL.ViewModels
{
    public abstract class BaseTreeVM : BaseTree
    {
        public BaseTreeVM() : base()
        {
            // CurrentDispatcher creates a dispatcher for the calling thread if it has none, so
            // construct on the thread whose dispatcher is wanted.
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public BaseTreeVM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }
    }

    public abstract class BaseTreeM : BaseTree
    {
        public BaseTreeM() : base()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public BaseTreeM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }
    }
}
