// Stand-in for the WDxf DXF library (objects): the underlay definitions an underlay refers to.
using System.IO;

namespace WDxf.Objects
{
    public abstract class UnderlayDefinition : DxfObject
    {
        protected UnderlayDefinition(string codeName, string name, string file) : base(codeName) { Name = name; File = file; }
        /// <summary>Name of the definition; also the sheet (DWF) or page (PDF) it shows.</summary>
        public string Name { get; set; }
        /// <summary>Path of the underlay file as given.</summary>
        public string File { get; set; }
    }

    public class UnderlayDwfDefinition : UnderlayDefinition
    {
        public UnderlayDwfDefinition(string file) : this(Path.GetFileNameWithoutExtension(file), file) { }
        public UnderlayDwfDefinition(string name, string file) : base("DWFDEFINITION", name, file) { }
    }

    public class UnderlayPdfDefinition : UnderlayDefinition
    {
        public UnderlayPdfDefinition(string file) : this(Path.GetFileNameWithoutExtension(file), file) { }
        public UnderlayPdfDefinition(string name, string file) : base("PDFDEFINITION", name, file) { }
    }
}
