namespace FENLARIA.BL.AutoBoundary
{
    // The strings passed to D are encoded and their table is absent: D decodes nothing and hands
    // each string back as it is written.
    public static partial class LineExtensions
    {
        private static string D(string encoded) => encoded;
    }

    public static partial class LineEnds
    {
        private static string D(string encoded) => encoded;
    }
}
