// Stand-in for the WDxf DXF library (table entries): layers and text styles.
namespace WDxf.Tables
{
    public class Layer : WDxf.DxfObject
    {
        public Layer(string name) : base("LAYER") { Name = name; }
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    public class TextStyle : WDxf.DxfObject
    {
        public TextStyle(string name, string font) : base("STYLE") { Name = name; FontFile = font; }
        public string Name { get; set; }
        public string FontFile { get; set; }
    }
}
