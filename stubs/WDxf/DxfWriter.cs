// Stand-in for the WDxf DXF library (the writer): turns a DxfDocument into an ASCII DXF file with
// HEADER, TABLES (LTYPE, LAYER, STYLE, APPID, BLOCK_RECORD), BLOCKS, ENTITIES, OBJECTS and EOF.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using WDxf.Blocks;
using WDxf.Entities;
using WDxf.Objects;
using WDxf.Tables;
using Attribute = WDxf.Entities.Attribute;

namespace WDxf.Sections
{
    /// <summary>
    /// Serialises a DxfDocument to DXF text in two passes. Write first renders the body (TABLES
    /// through EOF), so every handle is taken from 0x20 upward. It then renders HEADER with
    /// $HANDSEED set to the next unused handle and puts it in front of the body. A version missing
    /// from AcadVer falls back to AutoCAD 2018; 2007 and later are written as UTF-8 without a byte
    /// order mark, earlier ones as ASCII with each non-ASCII character escaped as \U+XXXX. Body
    /// gathers the blocks reached through inserts, including nested ones; the first block of a name
    /// wins, names compared without case. It also gathers the layers and text styles in use, and
    /// gives each underlay definition a handle before anything is written. The BLOCK_RECORD table
    /// must come first because it fills _blockRecords, which BlockDefinition and the model-space
    /// entities then look up.
    /// </summary>
    internal class DxfWriter
    {
        internal static readonly Dictionary<DxfVersion, string> AcadVer = new Dictionary<DxfVersion, string>
        {
            [DxfVersion.AutoCad2000] = "AC1015", [DxfVersion.AutoCad2004] = "AC1018", [DxfVersion.AutoCad2007] = "AC1021",
            [DxfVersion.AutoCad2010] = "AC1024", [DxfVersion.AutoCad2013] = "AC1027", [DxfVersion.AutoCad2018] = "AC1032"
        };

        private readonly StringBuilder _sb = new StringBuilder();
        private readonly bool _unicode;
        private int _handle = 0x20;
        private readonly Dictionary<string, string> _blockRecords = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<UnderlayDefinition, string> _definitions = new Dictionary<UnderlayDefinition, string>();

        private DxfWriter(bool unicode) { _unicode = unicode; }

        internal static byte[] Write(DxfDocument doc)
        {
            DxfVersion version = AcadVer.ContainsKey(doc.DrawingVariables.AcadVer) ? doc.DrawingVariables.AcadVer : DxfVersion.AutoCad2018;
            var w = new DxfWriter(version >= DxfVersion.AutoCad2007);
            string body = w.Body(doc);
            w._sb.Clear();
            w.Section("HEADER");
            w.P(9, "$ACADVER"); w.P(1, AcadVer[version]);
            w.P(9, "$DWGCODEPAGE"); w.P(3, doc.DrawingVariables.DwgCodePage);
            w.P(9, "$HANDSEED"); w.P(5, w.Next());
            w.P(0, "ENDSEC");
            string text = w._sb + body;
            return w._unicode ? new UTF8Encoding(false).GetBytes(text) : Encoding.ASCII.GetBytes(text);
        }

        private string Body(DxfDocument doc)
        {
            // Everything the drawing refers to: blocks (nested ones too), layers, text styles, underlay files.
            var blocks = new List<Block>();
            void Collect(IEnumerable<EntityObject> entities)
            {
                foreach (Insert i in entities.OfType<Insert>())
                    if (i.Block != null && !blocks.Any(b => string.Equals(b.Name, i.Block.Name, System.StringComparison.OrdinalIgnoreCase)))
                    {
                        blocks.Add(i.Block);
                        Collect(i.Block.Entities);
                    }
            }
            Collect(doc.Entities.All);
            IEnumerable<EntityObject> everything = doc.Entities.All.Concat(blocks.SelectMany(b => b.Entities.Concat(b.AttributeDefinitions)));
            List<string> layers = new[] { "0" }.Concat(everything.Select(e => e.Layer?.Name))
                .Concat(everything.OfType<Insert>().SelectMany(i => i.Attributes).Select(a => a.Layer?.Name))
                .Where(n => !string.IsNullOrEmpty(n)).Distinct(System.StringComparer.OrdinalIgnoreCase).ToList();
            List<TextStyle> styles = new[] { new TextStyle("Standard", "txt") }.Concat(everything.OfType<Text>().Select(t => t.Style).Where(s => s != null))
                .GroupBy(s => s.Name, System.StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToList();
            foreach (UnderlayDefinition d in doc.Entities.Underlays.Select(u => u.Definition).Distinct())
                _definitions[d] = Next();

            Section("TABLES");
            Table("LTYPE", new[] { "ByBlock", "ByLayer", "Continuous" }, (h, name) =>
            {
                Record("LTYPE", h, "AcDbLinetypeTableRecord", name);
                P(3, name == "Continuous" ? "Solid line" : ""); P(72, 65); P(73, 0); P(40, 0.0);
            });
            Table("LAYER", layers, (h, name) => { Record("LAYER", h, "AcDbLayerTableRecord", name); P(62, 7); P(6, "Continuous"); });
            Table("STYLE", styles, (h, s) =>
            {
                Record("STYLE", h, "AcDbTextStyleTableRecord", s.Name);
                P(40, 0.0); P(41, 1.0); P(50, 0.0); P(71, 0); P(42, 2.5); P(3, s.FontFile ?? ""); P(4, "");
            });
            Table("APPID", new[] { "ACAD" }, (h, name) => Record("APPID", h, "AcDbRegAppTableRecord", name));
            var recordNames = new[] { "*Model_Space", "*Paper_Space" }.Concat(blocks.Select(b => b.Name)).ToList();
            Table("BLOCK_RECORD", recordNames, (h, name) =>
            {
                _blockRecords[name] = h;
                P(0, "BLOCK_RECORD"); P(5, h); P(330, _tableHandle); P(100, "AcDbSymbolTableRecord"); P(100, "AcDbBlockTableRecord"); P(2, name);
            });
            P(0, "ENDSEC");

            Section("BLOCKS");
            BlockDefinition(new Block("*Model_Space"));
            BlockDefinition(new Block("*Paper_Space"));
            foreach (Block b in blocks) BlockDefinition(b);
            P(0, "ENDSEC");

            Section("ENTITIES");
            foreach (EntityObject e in doc.Entities.All) Entity(e, _blockRecords["*Model_Space"]);
            P(0, "ENDSEC");

            Section("OBJECTS");
            string root = Next(), groups = Next();
            var dictionaries = _definitions.Keys.GroupBy(d => d is UnderlayPdfDefinition ? "ACAD_PDFDEFINITIONS" : "ACAD_DWFDEFINITIONS")
                .ToDictionary(g => g.Key, g => (handle: Next(), definitions: g.ToList()));
            Dictionary(root, "0", new[] { ("ACAD_GROUP", groups) }.Concat(dictionaries.Select(d => (d.Key, d.Value.handle))));
            Dictionary(groups, root, new (string, string)[0]);
            foreach (var d in dictionaries)
            {
                Dictionary(d.Value.handle, root, d.Value.definitions.Select((def, n) => (def.Name + (n > 0 ? "_" + n : ""), _definitions[def])));
                foreach (UnderlayDefinition def in d.Value.definitions)
                {
                    P(0, def.CodeName); P(5, _definitions[def]); P(330, d.Value.handle); P(100, "AcDbUnderlayDefinition");
                    P(1, def.File ?? ""); P(2, def.Name ?? "");
                }
            }
            P(0, "ENDSEC");
            P(0, "EOF");
            return _sb.ToString();
        }

        private string _tableHandle;

        private void Table<T>(string name, IEnumerable<T> items, System.Action<string, T> record)
        {
            _tableHandle = Next();
            List<T> list = items.ToList();
            P(0, "TABLE"); P(2, name); P(5, _tableHandle); P(330, "0"); P(100, "AcDbSymbolTable"); P(70, list.Count);
            foreach (T item in list) record(Next(), item);
            P(0, "ENDTAB");
        }

        private void Record(string type, string handle, string subclass, string name)
        {
            P(0, type); P(5, handle); P(330, _tableHandle); P(100, "AcDbSymbolTableRecord"); P(100, subclass); P(2, name); P(70, 0);
        }

        private void Dictionary(string handle, string owner, IEnumerable<(string key, string value)> entries)
        {
            P(0, "DICTIONARY"); P(5, handle); P(330, owner); P(100, "AcDbDictionary"); P(281, 1);
            foreach (var (key, value) in entries) { P(3, key); P(350, value); }
        }

        private void BlockDefinition(Block b)
        {
            string owner = _blockRecords[b.Name];
            P(0, "BLOCK"); P(5, Next()); P(330, owner); P(100, "AcDbEntity"); P(8, "0"); P(100, "AcDbBlockBegin");
            P(2, b.Name); P(70, b.AttributeDefinitions.Count > 0 ? 2 : 0); Point(b.Origin); P(3, b.Name); P(1, "");
            foreach (EntityObject e in b.Entities.Concat(b.AttributeDefinitions)) Entity(e, owner);
            P(0, "ENDBLK"); P(5, Next()); P(330, owner); P(100, "AcDbEntity"); P(8, "0"); P(100, "AcDbBlockEnd");
        }

        private string Head(string type, string owner, Layer layer)
        {
            string h = Next();
            P(0, type); P(5, h); P(330, owner); P(100, "AcDbEntity"); P(8, string.IsNullOrEmpty(layer?.Name) ? "0" : layer.Name);
            return h;
        }

        private void Entity(EntityObject e, string owner)
        {
            switch (e)
            {
                case Polyline2D p:
                    Head("LWPOLYLINE", owner, p.Layer); P(100, "AcDbPolyline");
                    P(90, p.Vertexes.Count); P(70, p.IsClosed ? 1 : 0);
                    if (p.Elevation != 0) P(38, p.Elevation);
                    foreach (Polyline2DVertex v in p.Vertexes)
                    {
                        P(10, v.Position.X); P(20, v.Position.Y);
                        if (v.Bulge != 0) P(42, v.Bulge);
                    }
                    break;
                case Text t:
                    Head("TEXT", owner, t.Layer); P(100, "AcDbText");
                    Point(t.Position); P(40, t.Height); P(1, t.Value ?? ""); P(7, t.Style?.Name ?? "Standard"); P(100, "AcDbText");
                    break;
                case AttributeDefinition d:
                    Head("ATTDEF", owner, d.Layer); P(100, "AcDbText");
                    Point(d.Position); P(40, d.Height); P(1, d.Value ?? ""); P(100, "AcDbAttributeDefinition");
                    P(3, d.Prompt ?? ""); P(2, d.Tag); P(70, 0);
                    break;
                case Insert i:
                    string h = Head("INSERT", owner, i.Layer); P(100, "AcDbBlockReference");
                    if (i.Attributes.Count > 0) P(66, 1);
                    P(2, i.Block.Name); Point(i.Position);
                    foreach (Attribute a in i.Attributes)
                    {
                        Head("ATTRIB", h, a.Layer ?? i.Layer); P(100, "AcDbText");
                        Point(a.Position); P(40, a.Height); P(1, a.Value ?? ""); P(100, "AcDbAttribute"); P(2, a.Tag); P(70, 0);
                    }
                    if (i.Attributes.Count > 0) Head("SEQEND", h, i.Layer);
                    break;
                case Underlay u:
                    Head(u.CodeName, owner, u.Layer); P(100, "AcDbUnderlayReference"); P(340, _definitions[u.Definition]);
                    Point(u.Position); P(41, u.Scale.X); P(42, u.Scale.Y); P(43, 1.0); P(50, 0.0); P(280, 2); P(281, 100); P(282, 0);
                    break;
                case RawEntity r:
                    P(0, r.CodeName); P(5, Next()); P(330, owner);
                    foreach (var pair in r.Codes) P(pair.Key, pair.Value);
                    break;
            }
        }

        private void Section(string name) { P(0, "SECTION"); P(2, name); }
        private void Point(Vector3 v) { P(10, v.X); P(20, v.Y); P(30, v.Z); }
        private string Next() => (_handle++).ToString("X");
        private void P(int code, int value) => P(code, value.ToString(CultureInfo.InvariantCulture));
        private void P(int code, double value) => P(code, value.ToString("0.0###############", CultureInfo.InvariantCulture));

        private void P(int code, string value)
        {
            _sb.Append(code.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("\r\n");
            // Before AutoCAD 2007 a DXF file is not Unicode: other characters are written as \U+XXXX.
            foreach (char c in value) _sb.Append(_unicode || c < 128 ? c.ToString() : "\\U+" + ((int)c).ToString("X4"));
            _sb.Append("\r\n");
        }
    }
}
