using FENLARIA.SL;

namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Page texts read from the resource keyed by the member's name.
    /// </summary>
    public static class Labels
    {
        public static string NOTIFIC_MSG_1 => ResourceEmbeddedSrv.Instance.GetResource(nameof(NOTIFIC_MSG_1));
    }
}
