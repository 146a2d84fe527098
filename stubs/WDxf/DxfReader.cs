// Stand-in for the WDxf DXF library (the reader): reads an ASCII DXF file into a DxfDocument:
// layers and styles, blocks, LWPOLYLINE, TEXT, INSERT with ATTRIB, ATTDEF and underlays; other
// entities are kept as their group codes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WDxf.Blocks;
using WDxf.Entities;
using WDxf.Objects;
using WDxf.Tables;
using Attribute = WDxf.Entities.Attribute;

namespace WDxf.Sections
{
    internal class DxfReader
    {
        private class Record
        {
            public string Type;
            public List<KeyValuePair<int, string>> Codes = new List<KeyValuePair<int, string>>();
            public string this[int code] => Codes.FirstOrDefault(c => c.Key == code).Value;
            public double Num(int code) => this[code] is string s ? double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : 0;
            public Vector3 Point => new Vector3(Num(10), Num(20), Num(30));
        }

        private readonly Dictionary<string, Layer> _layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TextStyle> _styles = new Dictionary<string, TextStyle>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, UnderlayDefinition> _definitions = new Dictionary<string, UnderlayDefinition>();
        private Insert _attributeOwner;

        /// <summary>Throws FormatException when the bytes are not an ASCII DXF drawing.</summary>
        internal static DxfDocument Read(byte[] bytes)
        {
            // The version and code page decide the text encoding: UTF-8 from AutoCAD 2007 on, the code page before.
            string latin = Encoding.Latin1.GetString(bytes);
            string acadVer = Regex.Match(latin, @"\$ACADVER\s*\r?\n\s*1\s*\r?\n([^\r\n]*)").Groups[1].Value.Trim();
            string codePage = Regex.Match(latin, @"\$DWGCODEPAGE\s*\r?\n\s*3\s*\r?\n([^\r\n]*)").Groups[1].Value.Trim();
            var doc = new DxfDocument(DxfWriter.AcadVer.FirstOrDefault(v => v.Value == acadVer, new KeyValuePair<DxfVersion, string>(DxfVersion.AutoCad2018, "")).Key);
            bool unicode = string.CompareOrdinal(acadVer, "AC1021") >= 0;
            if (codePage.Length > 0) doc.DrawingVariables.DwgCodePage = codePage;
            string text = unicode ? Encoding.UTF8.GetString(bytes) : CodePage(codePage).GetString(bytes);
            new DxfReader().Fill(doc, Records(text, unicode));
            return doc;
        }

        private static Encoding CodePage(string dwgCodePage)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return int.TryParse(dwgCodePage.Replace("ANSI_", ""), out int page) && page > 0 ? Encoding.GetEncoding(page) : Encoding.Latin1;
        }

        private static List<Record> Records(string text, bool unicode)
        {
            string[] lines = text.Split('\n');
            var records = new List<Record>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), out int code)) throw new FormatException($"Line {i + 1}: no group code.");
                string value = lines[i + 1].TrimEnd('\r');
                // Before AutoCAD 2007 characters outside the code page are written as \U+XXXX.
                if (!unicode) value = Regex.Replace(value, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                if (code == 0) records.Add(new Record { Type = value.Trim() });
                else if (records.Count > 0) records[^1].Codes.Add(new KeyValuePair<int, string>(code, value));
            }
            if (!records.Any(r => r.Type == "SECTION")) throw new FormatException("No DXF section.");
            return records;
        }

        private void Fill(DxfDocument doc, List<Record> records)
        {
            // Underlay definitions sit in OBJECTS, after the underlays that refer to them.
            foreach (Record r in records.Where(r => r.Type == "DWFDEFINITION" || r.Type == "PDFDEFINITION"))
                _definitions[r[5] ?? ""] = r.Type == "PDFDEFINITION"
                    ? new UnderlayPdfDefinition(r[2] ?? "", r[1] ?? "")
                    : new UnderlayDwfDefinition(r[2] ?? "", r[1] ?? "");

            var blocks = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
            var inserts = new List<(Insert insert, string name)>();
            string section = null;
            Block block = null;
            foreach (Record r in records)
            {
                if (r.Type == "EOF") break;
                if (r.Type == "SECTION") { section = r[2]; continue; }
                if (r.Type == "ENDSEC") { section = null; continue; }
                switch (section)
                {
                    case "TABLES" when r.Type == "LAYER":
                        Layer(r[2]);
                        break;
                    case "TABLES" when r.Type == "STYLE":
                        _styles[r[2] ?? ""] = new TextStyle(r[2], r[3] ?? "");
                        break;
                    case "BLOCKS" when r.Type == "BLOCK":
                        string name = r[2] ?? "";
                        // Model and paper space entities are read from ENTITIES.
                        block = name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase)
                            ? null : new Block(name) { Origin = r.Point };
                        if (block != null) blocks[name] = block;
                        break;
                    case "BLOCKS" when r.Type == "ENDBLK":
                        block = null;
                        break;
                    case "BLOCKS":
                    case "ENTITIES":
                        EntityObject e = Entity(r, inserts);
                        if (e == null) break;
                        if (section == "ENTITIES") doc.Entities.Add(e);
                        else block?.Add(e);
                        break;
                }
            }
            // A block missing from the file becomes an empty block of that name.
            foreach (var (insert, name) in inserts)
                insert.Block = blocks.TryGetValue(name, out Block b) ? b : blocks[name] = new Block(name);
        }

        private Layer Layer(string name)
        {
            name = string.IsNullOrEmpty(name) ? "0" : name;
            return _layers.TryGetValue(name, out Layer layer) ? layer : _layers[name] = new Layer(name);
        }

        /// <summary>Null for the ATTRIB and SEQEND records that belong to the insert before them.</summary>
        private EntityObject Entity(Record r, List<(Insert, string)> inserts)
        {
            if (_attributeOwner != null && r.Type == "ATTRIB")
            {
                _attributeOwner.Attributes.Add(new Attribute(r[2] ?? "") { Value = r[1] ?? "", Position = r.Point, Height = r.Num(40), Layer = Layer(r[8]) });
                return null;
            }
            bool endOfAttributes = _attributeOwner != null && r.Type == "SEQEND";
            _attributeOwner = null;
            if (endOfAttributes) return null;

            Layer layer = Layer(r[8]);
            switch (r.Type)
            {
                case "LWPOLYLINE":
                    var vertexes = new List<Polyline2DVertex>();
                    foreach (var c in r.Codes)
                    {
                        double v = c.Key is 10 or 20 or 42 ? double.Parse(c.Value, NumberStyles.Float, CultureInfo.InvariantCulture) : 0;
                        if (c.Key == 10) vertexes.Add(new Polyline2DVertex(v, 0));
                        else if (c.Key == 20 && vertexes.Count > 0) vertexes[^1].Position = new Vector2(vertexes[^1].Position.X, v);
                        else if (c.Key == 42 && vertexes.Count > 0) vertexes[^1].Bulge = v;
                    }
                    return new Polyline2D(vertexes, ((int)r.Num(70) & 1) == 1) { Elevation = r.Num(38), Layer = layer };
                case "TEXT":
                    string styleName = r[7] ?? "Standard";
                    TextStyle style = _styles.TryGetValue(styleName, out TextStyle s) ? s : _styles[styleName] = new TextStyle(styleName, "");
                    return new Text(r[1] ?? "", r.Point, r.Num(40), style) { Layer = layer };
                case "ATTDEF":
                    return new AttributeDefinition(r[2] ?? "") { Value = r[1] ?? "", Prompt = r[3] ?? "", Position = r.Point, Height = r.Num(40), Layer = layer };
                case "INSERT":
                    var insert = new Insert(null) { Position = r.Point, Layer = layer };
                    inserts.Add((insert, r[2] ?? ""));
                    if (r[66]?.Trim() == "1") _attributeOwner = insert;
                    return insert;
                case "DWFUNDERLAY":
                case "PDFUNDERLAY":
                    if (!_definitions.TryGetValue(r[340] ?? "", out UnderlayDefinition definition)) return null;
                    return new Underlay(definition) { Position = r.Point, Scale = new Vector2(r.Num(41), r.Num(42)), Layer = layer };
                default:
                    // Own handle, owner and reactor groups are dropped: the writer gives new ones.
                    var codes = new List<KeyValuePair<int, string>>();
                    bool inGroup = false;
                    foreach (var c in r.Codes)
                    {
                        if (c.Key == 102) { inGroup = c.Value.StartsWith("{"); continue; }
                        if (!inGroup && c.Key != 5 && c.Key != 330 && c.Key != 360) codes.Add(c);
                    }
                    return new RawEntity(r.Type, codes) { Layer = layer };
            }
        }
    }
}
