namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Separators used in page titles.
    /// </summary>
    public static class Symbols
    {
        public const string ArrowForward = " → ";
    }
}
