// Stand-in for Revit's API (RevitAPI.dll): the document's print settings.
namespace Autodesk.Revit.DB
{
    public enum ZoomType { FitToPage = 0, Zoom = 1 }
    public enum PaperPlacementType { Center = 0, LowerLeft = 1 }
    public enum MarginType { NoMargin = 0, UserDefined = 2 }

    public partial class PrintParameters
    {
        public ZoomType ZoomType { get; set; } = ZoomType.FitToPage;
        public int Zoom { get; set; } = 100;
        public PaperPlacementType PaperPlacement { get; set; } = PaperPlacementType.Center;
        public MarginType MarginType { get; set; } = MarginType.NoMargin;
        public double UserDefinedMarginX { get; set; }
        public double UserDefinedMarginY { get; set; }
        internal PrintParameters Copy() => (PrintParameters)MemberwiseClone();
    }

    public partial class InSessionPrintSetting
    {
        public PrintParameters PrintParameters { get; } = new PrintParameters();
    }

    public partial class PrintSetup
    {
        public InSessionPrintSetting InSession { get; } = new InSessionPrintSetting();
        /// <summary>The settings in force (what the last Apply committed).</summary>
        internal PrintParameters CurrentPrintParameters { get; set; } = new PrintParameters();
    }

    public partial class PrintManager
    {
        public PrintSetup PrintSetup { get; } = new PrintSetup();
        public void Apply() => PrintSetup.CurrentPrintParameters = PrintSetup.InSession.PrintParameters.Copy();
    }

    public partial class Document
    {
        private PrintManager _printManager;
        public PrintManager PrintManager => _printManager ??= new PrintManager();
    }

    public partial class Transform
    {
        /// <summary>
        /// Any index other than 0 and 1 gives BasisZ here, negative ones included; in Revit the
        /// basis index ranges only over 0, 1 and 2.
        /// </summary>
        public XYZ get_Basis(int index) => index == 0 ? BasisX : index == 1 ? BasisY : BasisZ;
        public Transform ScaleBasis(double scale)
        {
            var t = new Transform(this) { BasisX = BasisX * scale, BasisY = BasisY * scale, BasisZ = BasisZ * scale };
            return t;
        }
    }
}
