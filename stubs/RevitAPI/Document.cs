// Stand-in for Revit's API (RevitAPI.dll): the document, holding its elements in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public partial class Document : IDisposable
    {
        private readonly Dictionary<long, Element> _elements = new();
        private long _nextId = 1000;
        internal readonly HashSet<ElementId> _added = new(), _modified = new(), _deleted = new();
        internal Transaction _openTransaction;

        public Document(Application application = null, string title = "Project1", string pathName = "")
        {
            Application = application;
            Title = title;
            PathName = pathName;
            Create = new Autodesk.Revit.Creation.Document(this);
            Settings = new Settings(this);
            ProjectInformation = new ProjectInfo(this);
            ClearChanges();
            application?.AddDocument(this);
        }

        public Application Application { get; }
        public string Title { get; set; }
        public string PathName { get; set; }
        public bool IsFamilyDocument { get; set; }
        internal bool IsLinked { get; set; }
        public bool IsModifiable => _openTransaction != null;
        public Autodesk.Revit.Creation.Document Create { get; }
        public ProjectInfo ProjectInformation { get; }
        public Settings Settings { get; private set; }
        public View ActiveView { get; set; }

        // element store
        internal void AddElement(Element e)
        {
            e.Id = new ElementId(_nextId++);
            _elements[e.Id.Value] = e;
            _added.Add(e.Id);
        }
        internal bool Contains(Element e) => e.Id != null && _elements.TryGetValue(e.Id.Value, out var x) && ReferenceEquals(x, e);
        internal IEnumerable<Element> AllElements() => _elements.Values;
        internal void MarkModified(Element e)
        {
            if (!Contains(e)) return;
            if (!_added.Contains(e.Id)) _modified.Add(e.Id);
        }
        internal void RequireModifiable()
        {
            if (!IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationForbiddenException("Attempting to modify the document outside of a transaction.");
        }

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;
        public Element GetElement(string uniqueId) => _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        /// <summary>Deletes the elements and the elements that depend on them; returns every id deleted.</summary>
        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            RequireModifiable();
            var result = new List<ElementId>();
            var queue = new Queue<ElementId>(elementIds);
            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                if (!_elements.TryGetValue(id.Value, out var e)) continue;
                _elements.Remove(id.Value);
                result.Add(id);
                if (!_added.Remove(id)) _deleted.Add(id);
                _modified.Remove(id);
                foreach (var dep in _elements.Values.Where(x => x.DependsOn(e)).Select(x => x.Id).ToList()) queue.Enqueue(dep);
            }
            return result;
        }

        public void Regenerate() => RequireModifiable();
        /// <summary>The document lives in memory: saving keeps it as it is.</summary>
        public void Save() { }
        internal void SaveAs(string filepath) { PathName = filepath; Title = System.IO.Path.GetFileNameWithoutExtension(filepath); }
        public bool Close() => Close(false);
        public bool Close(bool saveModified) { Application?.RemoveDocument(this); return true; }
        public void Dispose() { }

        /// <summary>Raises the application's DocumentChanged with what the committed transaction did.</summary>
        internal void FlushChanges()
        {
            var args = new Autodesk.Revit.DB.Events.DocumentChangedEventArgs(this, _added.ToList(), _modified.ToList(), _deleted.ToList());
            ClearChanges();
            Application?.RaiseDocumentChanged(args);
        }
        /// <summary>Which elements exist: taken when a transaction starts, put back when it rolls back (elements made are dropped, deleted ones return; edits to kept elements stay).</summary>
        internal Dictionary<long, Element> SnapshotElements() => new Dictionary<long, Element>(_elements);
        internal void RestoreElements(Dictionary<long, Element> snapshot)
        {
            if (snapshot == null) return;
            foreach (var id in _elements.Keys.Where(k => !snapshot.ContainsKey(k)).ToList()) { _elements.Remove(id); _added.Remove(new ElementId(id)); }
            foreach (var kv in snapshot.Where(kv => !_elements.ContainsKey(kv.Key)).ToList()) { _elements[kv.Key] = kv.Value; _deleted.Remove(kv.Value.Id); }
        }
        internal void ClearChanges() { _added.Clear(); _modified.Clear(); _deleted.Clear(); }
    }

    public partial class Settings
    {
        internal Settings(Document doc) { Categories = new Categories(doc); }
        public Categories Categories { get; }
    }

    public partial class ProjectInfo : Element
    {
        public ProjectInfo(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_ProjectInformation); Name = "Project Information"; }
    }

    public partial class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; set; }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    /// <summary>Document.Create: the creation members the add-ins call, making the elements in memory.</summary>
    public partial class Document
    {
        internal Document(Autodesk.Revit.DB.Document owner) { Owner = owner; }
        internal Autodesk.Revit.DB.Document Owner { get; }
    }
}
