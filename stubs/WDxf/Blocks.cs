// Stand-in for the WDxf DXF library (blocks): a named group of entities that inserts place.
using System.Collections.Generic;
using WDxf.Entities;

namespace WDxf.Blocks
{
    public class Block : DxfObject
    {
        public Block(string name) : base("BLOCK") { Name = name; }
        public string Name { get; set; }
        /// <summary>Base point: the block point that lands on an insert's position.</summary>
        public Vector3 Origin { get; set; }
        public List<EntityObject> Entities { get; } = new List<EntityObject>();
        public List<AttributeDefinition> AttributeDefinitions { get; } = new List<AttributeDefinition>();

        /// <summary>Makes a block named name of a DXF file's drawing: its entities, with its ATTDEFs as the
        /// attribute definitions. Null when the file cannot be read as DXF.</summary>
        public static Block Load(string file, string name)
        {
            DxfDocument doc = DxfDocument.Load(file);
            if (doc == null) return null;
            var block = new Block(name);
            foreach (EntityObject e in doc.Entities.All) block.Add(e);
            return block;
        }

        internal void Add(EntityObject e)
        {
            if (e is AttributeDefinition d) AttributeDefinitions.Add(d);
            else Entities.Add(e);
        }
    }
}
