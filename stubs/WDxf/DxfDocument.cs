// Stand-in for the WDxf DXF library (the document): holds a drawing's entities, saves it as an
// ASCII DXF file and loads such files back.
using System;
using System.IO;
using WDxf.Header;
using WDxf.Sections;

namespace WDxf
{
    public class DxfDocument
    {
        public DxfDocument() : this(DxfVersion.AutoCad2018) { }
        public DxfDocument(DxfVersion version) { DrawingVariables.AcadVer = version; }

        public HeaderVariables DrawingVariables { get; } = new HeaderVariables();
        public DrawingEntities Entities { get; } = new DrawingEntities();

        /// <summary>Writes the drawing as an ASCII DXF file (binary DXF is not supported).</summary>
        public bool Save(string file, bool isBinary = false)
        {
            if (isBinary) throw new NotSupportedException("Binary DXF is not supported.");
            File.WriteAllBytes(file, DxfWriter.Write(this));
            return true;
        }

        /// <summary>Reads an ASCII DXF file; null when it is missing or is not DXF.</summary>
        public static DxfDocument Load(string file)
        {
            if (!File.Exists(file)) return null;
            try { return DxfReader.Read(File.ReadAllBytes(file)); }
            catch (FormatException) { return null; }
        }
    }
}
