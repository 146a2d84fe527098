// Stand-in for Revit's API (RevitAPI.dll): namespaces the add-ins import but take no member from (each needs one type to exist).
namespace Autodesk.Revit.DB.Structure { internal static partial class NamespaceMarker { } }
namespace Autodesk.Revit.DB.Structure.StructuralSections { internal static partial class NamespaceMarker { } }
namespace Autodesk.Revit.DB.Mechanical { internal static partial class NamespaceMarker { } }
namespace Autodesk.Revit.DB.Exceptions { internal static partial class NamespaceMarker { } }
