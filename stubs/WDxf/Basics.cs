// Stand-in for the WDxf DXF library (vectors, versions, the document object base): a small
// replacement with only the members the area-plan add-in calls.
namespace WDxf
{
    public struct Vector2
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Vector2(double x, double y) { X = x; Y = y; }
        public override string ToString() => $"{X}, {Y}";
    }

    public struct Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public override string ToString() => $"{X}, {Y}, {Z}";
    }

    /// <summary>AutoCAD release a document is written for; the value is the release year less 2000 ($ACADVER below).</summary>
    public enum DxfVersion
    {
        AutoCad2000 = 0,
        AutoCad2004 = 4,
        AutoCad2007 = 7,
        AutoCad2010 = 10,
        AutoCad2013 = 13,
        AutoCad2018 = 18
    }

    /// <summary>Anything a DXF file holds; CodeName is its DXF type name.</summary>
    public abstract class DxfObject
    {
        protected DxfObject(string codeName) { CodeName = codeName; }
        public string CodeName { get; internal set; }
    }
}
