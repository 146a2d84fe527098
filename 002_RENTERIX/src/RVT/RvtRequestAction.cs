using System.Threading;

namespace RENTERIX.RVT
{
    /// <summary>
    /// The one pending request of the external event: Make sets it from the panel, Take reads
    /// and clears it in Revit's context.
    /// </summary>
    public class RvtRequestAction
    {
        private int _request = (int)RvtRequestActionId.NONE;

        public RvtRequestActionId Take()
        {
            return (RvtRequestActionId)Interlocked.Exchange(ref _request, (int)RvtRequestActionId.NONE);
        }

        public void Make(RvtRequestActionId request)
        {
            Interlocked.Exchange(ref _request, (int)request);
        }
    }
}
