// Stand-in for the WDxf DXF library (entities): polylines, texts, block inserts with attributes,
// attribute definitions and underlays, with only the members the area-plan add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using WDxf.Blocks;
using WDxf.Objects;
using WDxf.Tables;

namespace WDxf.Entities
{
    public abstract class EntityObject : DxfObject, ICloneable
    {
        protected EntityObject(string codeName) : base(codeName) { }
        public Layer Layer { get; set; } = new Layer("0");
        public abstract object Clone();
    }

    public class Polyline2DVertex
    {
        public Polyline2DVertex(double x, double y, double bulge = 0) : this(new Vector2(x, y), bulge) { }
        public Polyline2DVertex(Vector2 position, double bulge = 0) { Position = position; Bulge = bulge; }
        public Vector2 Position { get; set; }
        /// <summary>Tangent of a quarter of the arc's sweep to the next vertex; negative turns clockwise, 0 is straight.</summary>
        public double Bulge { get; set; }
    }

    /// <summary>Written as LWPOLYLINE.</summary>
    public class Polyline2D : EntityObject
    {
        public Polyline2D(IEnumerable<Polyline2DVertex> vertexes, bool isClosed = false) : base("LWPOLYLINE")
        {
            Vertexes = new List<Polyline2DVertex>(vertexes);
            IsClosed = isClosed;
        }
        public List<Polyline2DVertex> Vertexes { get; }
        public bool IsClosed { get; set; }
        public double Elevation { get; set; }
        public override object Clone() =>
            new Polyline2D(Vertexes.Select(v => new Polyline2DVertex(v.Position, v.Bulge)), IsClosed) { Elevation = Elevation, Layer = Layer };
    }

    public class Text : EntityObject
    {
        public Text(string text, Vector3 position, double height, TextStyle style) : base("TEXT")
        {
            Value = text; Position = position; Height = height; Style = style;
        }
        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; }
        public TextStyle Style { get; set; }
        public override object Clone() => new Text(Value, Position, Height, Style) { Layer = Layer };
    }

    /// <summary>A block's field template (ATTDEF); each insert of the block gets an Attribute from it.</summary>
    public class AttributeDefinition : EntityObject
    {
        public AttributeDefinition(string tag) : base("ATTDEF") { Tag = tag; }
        public string Tag { get; set; }
        public string Prompt { get; set; } = "";
        public string Value { get; set; } = "";
        public Vector3 Position { get; set; }
        public double Height { get; set; } = 1;
        public override object Clone() =>
            new AttributeDefinition(Tag) { Prompt = Prompt, Value = Value, Position = Position, Height = Height, Layer = Layer };
    }

    /// <summary>An insert's field value (ATTRIB).</summary>
    public class Attribute : DxfObject, ICloneable
    {
        public Attribute(string tag) : base("ATTRIB") { Tag = tag; }
        public string Tag { get; set; }
        public string Value { get; set; } = "";
        public Vector3 Position { get; set; }
        public double Height { get; set; } = 1;
        public Layer Layer { get; set; }
        public object Clone() => new Attribute(Tag) { Value = Value, Position = Position, Height = Height, Layer = Layer };
    }

    public class Insert : EntityObject
    {
        /// <summary>Places the block at position (unscaled, unrotated) with one attribute per definition, at the definition's place relative to the block origin.</summary>
        public Insert(Block block, Vector3 position) : this(block)
        {
            Position = position;
            foreach (AttributeDefinition d in block.AttributeDefinitions)
                Attributes.Add(new Attribute(d.Tag)
                {
                    Value = d.Value, Height = d.Height, Layer = d.Layer,
                    Position = new Vector3(d.Position.X - block.Origin.X + position.X, d.Position.Y - block.Origin.Y + position.Y, d.Position.Z - block.Origin.Z + position.Z)
                });
        }
        internal Insert(Block block) : base("INSERT") { Block = block; }
        public Block Block { get; internal set; }
        public Vector3 Position { get; set; }
        public List<Attribute> Attributes { get; } = new List<Attribute>();
        public override object Clone()
        {
            var insert = new Insert(Block) { Position = Position, Layer = Layer };
            insert.Attributes.AddRange(Attributes.Select(a => (Attribute)a.Clone()));
            return insert;
        }
    }

    /// <summary>A DWF/DWFx or PDF file shown under the drawing (DWFUNDERLAY / PDFUNDERLAY).</summary>
    public class Underlay : EntityObject
    {
        public Underlay(UnderlayDefinition definition) : base(definition is UnderlayPdfDefinition ? "PDFUNDERLAY" : "DWFUNDERLAY")
        {
            Definition = definition;
        }
        public UnderlayDefinition Definition { get; }
        public Vector3 Position { get; set; }
        public Vector2 Scale { get; set; } = new Vector2(1, 1);
        public override object Clone() => new Underlay(Definition) { Position = Position, Scale = Scale, Layer = Layer };
    }

    /// <summary>An entity of a kind this library does not model (a block file's lines, circles, hatches...),
    /// kept as its group codes and written back as read, without its own handle and owner.</summary>
    internal class RawEntity : EntityObject
    {
        public RawEntity(string codeName, List<KeyValuePair<int, string>> codes) : base(codeName) { Codes = codes; }
        public List<KeyValuePair<int, string>> Codes { get; }
        public override object Clone() => new RawEntity(CodeName, new List<KeyValuePair<int, string>>(Codes)) { Layer = Layer };
    }
}
