// Stand-in for Revit's API (RevitAPI.dll): families, family types and instances held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Family : Element
    {
        public Family(Document document) : base(document) { }
        public Category FamilyCategory { get; set; }
        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.AllElements().OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public partial class FamilySymbol : ElementType
    {
        public FamilySymbol(Document document, Family family) : base(document)
        {
            Family = family;
            if (family != null) { FamilyName = family.Name; Category = family.FamilyCategory; }
        }
        public Family Family { get; }
        internal override bool DependsOn(Element other) => base.DependsOn(other) || other == Family;
    }

    public partial class FamilyInstance : Element
    {
        public FamilyInstance(Document document, FamilySymbol symbol) : base(document)
        {
            if (symbol != null) { TypeId = symbol.Id; Category = symbol.Category; Name = symbol.Name; }
        }
    }
}
