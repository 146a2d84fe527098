// Stand-in for Revit's API (RevitAPI.dll): shared parameter definitions, files and bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ExternalDefinition : Definition
    {
        public ExternalDefinition(string name, Guid guid, ForgeTypeId dataType) { Name = name; GUID = guid; DataType = dataType; }
        public Guid GUID { get; }
        public string Description { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
    }
}
