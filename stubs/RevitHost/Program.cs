// Stand-in for Revit, the host program: see README.
namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args) => 0;
    }
}
