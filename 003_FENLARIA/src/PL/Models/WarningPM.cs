namespace FENLARIA.PL.Models
{
    /// <summary>
    /// One warning of the project check: the tree item whose validation failed and its exception.
    /// </summary>
    public class WarningPM
    {
        public BasePM Item { get; }

        public Exception Exception { get; }

        public WarningPM(BasePM item, Exception exception)
        {
            Item = item;
            Exception = exception;
        }
    }
}
