// Stand-in for Revit's API (RevitAPI.dll): FilteredElementCollector and element filters over a document's elements in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private IEnumerable<Element> _items;
        /// <summary>
        /// Nothing checks that a filter was applied, so these collectors list every element. Revit
        /// throws when a collector with no filter is iterated or asked for its elements.
        /// </summary>
        public FilteredElementCollector(Document document)
        {
            _items = document.AllElements().ToList();
        }
        /// <summary>The elements of one view: those it owns and the model elements it shows.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View;
            _items = document.AllElements().Where(e => e.OwnerViewId == viewId
                || (e.OwnerViewId == ElementId.InvalidElementId && e is not ElementType && e is not View && view != null && view.Shows(e))).ToList();
        }
        /// <summary>The model elements of a linked document shown in a host view.</summary>
        public FilteredElementCollector(Document hostDocument, ElementId viewId, ElementId linkId)
        {
            var link = hostDocument.GetElement(linkId) as RevitLinkInstance;
            _items = link?.GetLinkDocument()?.AllElements().Where(e => e.OwnerViewId == ElementId.InvalidElementId && e is not View).ToList()
                     ?? new List<Element>();
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            _items = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }
        private FilteredElementCollector Where(Func<Element, bool> predicate) { _items = _items.Where(predicate).ToList(); return this; }
        /// <summary>
        /// Any .NET type is accepted, and it also matches subclasses. Revit refuses types that have
        /// no native class of their own, such as Area.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category != null && e.Category.BuiltInCategory == category);
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesElement);
        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude) => Where(e => !idsToExclude.Contains(e.Id));
        public IList<Element> ToElements() => _items.ToList();
        public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Holds nothing to free, so Dispose does nothing; Revit's collector releases its native
        /// resources here.
        /// </summary>
        public void Dispose() { }
    }

    public partial class View
    {
        /// <summary>Whether a model element shows in this view: sheets show none; plans show their level's elements
        /// (and those with no level), areas and area boundary lines only on area plans of their scheme; other views all.</summary>
        internal virtual bool Shows(Element e)
        {
            if (this is ViewSheet) return false;
            if (this is not ViewPlan plan) return true;
            var scheme = e is Area a ? a.AreaSchemeId : e is CurveElement c ? c.AreaSchemeId : ElementId.InvalidElementId;
            if (scheme != ElementId.InvalidElementId && scheme != plan.AreaSchemeId) return false;
            return GenLevel == null || e.LevelId == ElementId.InvalidElementId || e.LevelId == GenLevel.Id;
        }
    }

    public abstract partial class ElementFilter
    {
        public abstract bool PassesElement(Element element);
    }

    public partial class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        public override bool PassesElement(Element element) => _type.IsInstanceOfType(element);
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _category;
        public ElementCategoryFilter(BuiltInCategory category) { _category = new ElementId(category); }
        public ElementCategoryFilter(ElementId categoryId) { _category = categoryId; }
        public override bool PassesElement(Element element) => element.Category != null && element.Category.Id == _category;
    }

    public partial class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule _rule;
        public ElementParameterFilter(FilterRule rule) { _rule = rule; }
        public override bool PassesElement(Element element) => _rule.Passes(element);
    }

    public partial class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
        public ElementId Parameter { get; }
        internal Parameter Of(Element e) => e.get_Parameter((BuiltInParameter)Parameter.Value)
            ?? e.Parameters.FirstOrDefault(p => p.Id == Parameter);
    }

    public abstract partial class FilterRule
    {
        internal abstract bool Passes(Element element);
    }

    public abstract partial class FilterNumericRuleEvaluator
    {
        internal abstract bool Evaluate(int comparison);
    }

    public partial class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int comparison) => comparison == 0;
    }

    public partial class FilterElementIdRule : FilterRule
    {
        private readonly ParameterValueProvider _provider;
        private readonly FilterNumericRuleEvaluator _evaluator;
        private readonly ElementId _value;
        public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
        {
            _provider = valueProvider; _evaluator = evaluator; _value = ruleValue;
        }
        internal override bool Passes(Element element)
        {
            var p = _provider.Of(element);
            return p != null && p.StorageType == StorageType.ElementId && _evaluator.Evaluate(p.AsElementId().Value.CompareTo(_value.Value));
        }
    }
}
