using System.Collections.Generic;
using System.Linq;
using FENLARIA.PL.Models;

namespace FENLARIA
{
    /// <summary>
    /// Searches the tree of presentation models (project, buildings, plans, areas, sheets) through
    /// Parent and Children. Id holds the Revit UniqueId, ElementId the Revit element id.
    /// </summary>
    public static class InheritanceHelper
    {
        /// <summary>The element itself and every descendant, depth first.</summary>
        private static IEnumerable<BasePM> SelfAndDescendants(BasePM root)
        {
            if (root == null) yield break;
            yield return root;
            foreach (var child in root.Children ?? Enumerable.Empty<BasePM>())
                foreach (var item in SelfAndDescendants(child))
                    yield return item;
        }

        public static List<T> GetAllChildren<T>(BasePM root) where T : BasePM =>
            SelfAndDescendants(root).Skip(1).OfType<T>().ToList();

        public static List<T> GetChildren<T>(BasePM parent) where T : BasePM =>
            (parent?.Children ?? Enumerable.Empty<BasePM>()).OfType<T>().ToList();

        /// <summary>Nearest ancestor of type T, or null.</summary>
        public static T GetParent<T>(BasePM element) where T : BasePM
        {
            for (var item = element?.Parent; item != null; item = item.Parent)
                if (item is T found) return found;
            return null;
        }

        public static List<BasePM> FindElementsByUniqueId(BasePM root, string uniqueId) =>
            SelfAndDescendants(root).Where(x => x.Id == uniqueId).ToList();

        public static BasePM FindElementByUniqueId(BasePM root, string uniqueId) =>
            SelfAndDescendants(root).FirstOrDefault(x => x.Id == uniqueId);

        public static List<BasePM> FindElementsByElementId(BasePM root, string elementId) =>
            SelfAndDescendants(root).Where(x => x.ElementId == elementId).ToList();

        public static BasePM FindElementByElementId(BasePM root, string elementId) =>
            SelfAndDescendants(root).FirstOrDefault(x => x.ElementId == elementId);
    }
}
