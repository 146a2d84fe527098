// Stand-in for Revit API members the area add-in (003_FENLARIA) uses and the stand-in lacked:
// indexers, transform basis access, and the in-session print setup the DXF sheet export sets.
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public partial class CurveArray
    {
        [IndexerName("Items")]
        public Curve this[int index] => get_Item(index);
    }

    public partial class Categories
    {
        [IndexerName("Items")]
        public Category this[BuiltInCategory category] => get_Item(category);
    }

    public partial class Transform
    {
        /// <summary>Basis vector 0, 1 or 2 (X, Y, Z).</summary>
        public XYZ get_Basis(int index) => index switch { 0 => BasisX, 1 => BasisY, 2 => BasisZ, _ => throw new System.ArgumentOutOfRangeException(nameof(index)) };

        /// <summary>The same transform with its basis vectors scaled; the origin stays.</summary>
        public Transform ScaleBasis(double scale) => new Transform(this) { BasisX = BasisX * scale, BasisY = BasisY * scale, BasisZ = BasisZ * scale };
    }

    public partial class Document
    {
        private PrintManager _printManager;
        public PrintManager PrintManager => _printManager ??= new PrintManager();
    }

    public enum ZoomType { FitToPage, Zoom }
    public enum PaperPlacementType { Center, LowerLeft, Margins }
    public enum MarginType { NoMargin, PrinterLimit, UserDefined }

    public class PrintParameters
    {
        public ZoomType ZoomType { get; set; } = ZoomType.FitToPage;
        public int Zoom { get; set; } = 100;
        public PaperPlacementType PaperPlacement { get; set; } = PaperPlacementType.Center;
        public MarginType MarginType { get; set; } = MarginType.NoMargin;
        public double UserDefinedMarginX { get; set; }
        public double UserDefinedMarginY { get; set; }
    }

    public class InSessionPrintSetting
    {
        public PrintParameters PrintParameters { get; } = new PrintParameters();
    }

    public class PrintSetup
    {
        public InSessionPrintSetting InSession { get; } = new InSessionPrintSetting();
        /// <summary>The parameters last applied.</summary>
        public PrintParameters CurrentPrintSetting { get; internal set; } = new PrintParameters();
    }

    /// <summary>Holds the document's print setup in memory.</summary>
    public class PrintManager
    {
        public PrintSetup PrintSetup { get; } = new PrintSetup();

        /// <summary>Makes the in-session parameters the current ones.</summary>
        public void Apply()
        {
            var p = PrintSetup.InSession.PrintParameters;
            PrintSetup.CurrentPrintSetting = new PrintParameters
            {
                ZoomType = p.ZoomType, Zoom = p.Zoom, PaperPlacement = p.PaperPlacement,
                MarginType = p.MarginType, UserDefinedMarginX = p.UserDefinedMarginX, UserDefinedMarginY = p.UserDefinedMarginY,
            };
        }
    }
}
