// Stand-in for Revit's API (RevitAPI.dll): element copy/move utilities, labels and other helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class CopyPasteOptions
    {
    }

    public static partial class ElementTransformUtils
    {
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation) =>
            CopyElements(document, new List<ElementId> { elementToCopy }, translation);
        public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, XYZ translation) =>
            CopyElements(document, elementsToCopy, document, Transform.CreateTranslation(translation), new CopyPasteOptions());
        /// <summary>Copies elements between documents: the copies refer to each other, and to same-named types and levels of the target.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            // The options argument is never read here, so same-named types and levels in the
            // target are reused without asking. In Revit, CopyPasteOptions can name a handler for
            // duplicate types.
            destinationDocument.RequireModifiable();
            var map = new Dictionary<ElementId, ElementId>();
            var sources = elementsToCopy.Select(sourceDocument.GetElement).Where(e => e != null).ToList();
            if (sourceDocument != destinationDocument)
                foreach (var e in sources)
                    foreach (var refId in new[] { e.TypeId, e.LevelId })
                        if (sourceDocument.GetElement(refId) is Element r && !map.ContainsKey(refId))
                        {
                            var same = destinationDocument.AllElements().FirstOrDefault(x => x.GetType() == r.GetType() && x.Name == r.Name);
                            if (same != null) map[refId] = same.Id;
                        }
            var result = new List<ElementId>();
            foreach (var e in sources)
            {
                var copy = e.CopyInto(destinationDocument, transform ?? Transform.Identity, map);
                map[e.Id] = copy.Id;
                result.Add(copy.Id);
            }
            // second pass: copies made earlier may refer to elements copied later
            foreach (var id in result) destinationDocument.GetElement(id).RemapIds(map);
            return result;
        }
        /// <summary>Copies view-specific elements from one view to another.</summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            // onto another plan: the copies move to its level (and, for area plans, its area scheme)
            var level = (destinationView as ViewPlan)?.GenLevel;
            var fromLevel = (sourceView as ViewPlan)?.GenLevel;
            var t = additionalTransform ?? Transform.Identity;
            if (level != null && fromLevel != null) t = Transform.CreateTranslation(new XYZ(0, 0, level.Elevation - fromLevel.Elevation)).Multiply(t);
            var ids = CopyElements(sourceView.Document, elementsToCopy, destinationView.Document, t, options);
            var scheme = (destinationView as ViewPlan)?.AreaSchemeId ?? ElementId.InvalidElementId;
            foreach (var id in ids)
            {
                var e = destinationView.Document.GetElement(id);
                if (e.OwnerViewId == sourceView.Id) e.OwnerViewId = destinationView.Id;
                if (level != null && e.LevelId != ElementId.InvalidElementId) e.LevelId = level.Id;
                if (scheme == ElementId.InvalidElementId) continue;
                if (e is Area a) a.AreaSchemeId = scheme;
                if (e is CurveElement c && c.AreaSchemeId != ElementId.InvalidElementId) c.AreaSchemeId = scheme;
            }
            return ids;
        }
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            document.RequireModifiable();
            var e = document.GetElement(elementToMove);
            var t = Transform.CreateTranslation(translation);
            // Only point and curve locations move here, and any other element is left in place
            // without error, while Revit also moves other kinds, such as sketch-based floors.
            switch (e.Location)
            {
                case LocationPoint lp: lp.Point = t.OfPoint(lp.Point); break;
                case LocationCurve lc: lc.Curve = lc.Curve.CreateTransformed(t); break;
            }
            e.Touch();
        }
    }

    public partial class Element
    {
        internal void RemapIds(IDictionary<ElementId, ElementId> map)
        {
            ElementId Map(ElementId id) => id != null && map.TryGetValue(id, out var n) ? n : id;
            TypeId = Map(TypeId); LevelId = Map(LevelId); OwnerViewId = Map(OwnerViewId); GroupId = Map(GroupId);
            AfterCopy(this, Transform.Identity, Map);
        }
    }

    public partial class LocationCurve
    {
        public bool Move(XYZ translation) { Curve = Curve.CreateTransformed(Transform.CreateTranslation(translation)); return true; }
    }

    public partial class LocationPoint
    {
        public bool Move(XYZ translation) { Point = Point + translation; return true; }
    }

    public static partial class LabelUtils
    {
        public static string GetLabelForSymbol(ForgeTypeId symbolTypeId)
        {
            var id = symbolTypeId.TypeId;
            var s = id.Substring(id.IndexOf(':') + 1);
            var name = s.Contains('-') ? s.Substring(0, s.IndexOf('-')) : s;
            // Only six symbols have labels here, and any other id returns the text between the
            // colon and the first hyphen. Revit labels every symbol and throws for an id that is
            // not a symbol.
            return name switch { "mm" => "mm", "cm" => "cm", "m" => "m", "ft" => "'", "mSup2" => "m²", "ftSup2" => "SF", _ => name };
        }
    }
}
