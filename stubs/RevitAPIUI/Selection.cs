// Stand-in for Revit's UI API (RevitAPIUI.dll): the selection and the user's picks, fed from queues.
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// What a user would pick is put in PickedReferences / PickedPoints beforehand; an empty queue
    /// is the user pressing Esc.
    /// </summary>
    public partial class Selection
    {
        private readonly UIDocument _uiDocument;
        private List<ElementId> _elementIds = new List<ElementId>();

        internal Selection(UIDocument uiDocument) { _uiDocument = uiDocument; }

        public Queue<Reference> PickedReferences { get; } = new Queue<Reference>();
        public Queue<XYZ> PickedPoints { get; } = new Queue<XYZ>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(_elementIds);

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _elementIds = new List<ElementId>(elementIds);
            _uiDocument.Application?.OnSelectionChanged(new SelectionChangedEventArgs());
        }

        /// <summary>Takes every queued reference; those the filter refuses can't be picked and are dropped.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (PickedReferences.Count == 0)
                throw new OperationCanceledException("The user aborted the pick operation.");
            var picked = new List<Reference>();
            while (PickedReferences.Count > 0)
            {
                Reference reference = PickedReferences.Dequeue();
                if (selectionFilter == null || selectionFilter.AllowElement(_uiDocument.Document.GetElement(reference.ElementId)))
                    picked.Add(reference);
            }
            return picked;
        }

        public XYZ PickPoint()
        {
            if (PickedPoints.Count == 0)
                throw new OperationCanceledException("The user aborted the pick operation.");
            return PickedPoints.Dequeue();
        }
    }
}
