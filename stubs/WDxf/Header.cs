// Stand-in for the WDxf DXF library (HEADER section): the header variables the writer and reader use.
namespace WDxf.Header
{
    public class HeaderVariables
    {
        /// <summary>$ACADVER.</summary>
        public DxfVersion AcadVer { get; set; } = DxfVersion.AutoCad2018;
        /// <summary>$DWGCODEPAGE: the code page of non-ASCII text before AutoCAD 2007 (later files are UTF-8).</summary>
        public string DwgCodePage { get; set; } = "ANSI_1252";
    }
}
