// Stand-in for Revit's API (RevitAPI.dll): the application services (application, controlled application, language).
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1, English_USA = 0, German = 1, Spanish = 2, French = 3, Italian = 4, Dutch = 5, Chinese_Simplified = 6,
        Chinese_Traditional = 7, Japanese = 8, Korean = 9, Russian = 10, Czech = 11, Polish = 12, Hungarian = 13, Brazilian_Portuguese = 14, English_GB = 15
    }

    /// <summary>The application as seen at startup: its events and version data.</summary>
    public partial class ControlledApplication
    {
        public ControlledApplication(Application application) { Application = application; }
        internal Application Application { get; }
        public LanguageType Language => Application.Language;
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized
        {
            add => Application.ApplicationInitialized += value;
            remove => Application.ApplicationInitialized -= value;
        }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged
        {
            add => Application.DocumentChanged += value;
            remove => Application.DocumentChanged -= value;
        }
    }

    public partial class Application
    {
        private readonly List<Document> _documents = new();
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        public IEnumerable<Document> Documents => _documents;
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
        public string SharedParametersFilename { get; set; } = "";
        public DefinitionFile OpenSharedParameterFile() =>
            System.IO.File.Exists(SharedParametersFilename) ? DefinitionFile.Read(SharedParametersFilename) : null;
        public Document NewProjectDocument(UnitSystem unitSystem) => NewProjectDocument("");
        /// <summary>A new project with what the default template holds: two levels, the solid fill pattern, the gross and rentable area schemes with a colour scheme each.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            var doc = new Document(this, "Project" + (_documents.Count + 1));
            new Level(doc) { Name = "Level 1", Elevation = 0 };
            new Level(doc) { Name = "Level 2", Elevation = 10 };
            new FillPatternElement(doc, new FillPattern("<Solid fill>", FillPatternTarget.Drafting, true));
            foreach (var (name, gross) in new[] { ("Gross Building", true), ("Rentable", false) })
            {
                var scheme = new AreaScheme(doc) { Name = name, IsGrossBuildingArea = gross };
                new ColorFillScheme(doc) { Name = "Schema 1", CategoryId = new ElementId(BuiltInCategory.OST_Areas), AreaSchemeId = scheme.Id };
            }
            doc.ClearChanges();
            return doc;
        }
        public Document NewFamilyDocument(string templateFileName) =>
            new Document(this, "Family" + (_documents.Count + 1)) { IsFamilyDocument = true };
        internal void AddDocument(Document d) { if (!_documents.Contains(d)) _documents.Add(d); }
        internal void RemoveDocument(Document d) => _documents.Remove(d);

        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        /// <summary>Raised by the host once the application is up.</summary>
        public void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
        internal void RaiseDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);
    }
}

namespace Autodesk.Revit.DB
{
    public enum UnitSystem { Imperial = 0, Metric = 1 }
}

namespace Autodesk.Revit.DB.Events
{
    public abstract partial class RevitAPIEventArgs : EventArgs { }

    public partial class ApplicationInitializedEventArgs : RevitAPIEventArgs { }

    public partial class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document _doc;
        private readonly ICollection<ElementId> _added, _modified, _deleted;
        public DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            _doc = document; _added = added; _modified = modified; _deleted = deleted;
        }
        public Document GetDocument() => _doc;
        public ICollection<ElementId> GetAddedElementIds() => _added;
        public ICollection<ElementId> GetModifiedElementIds() => _modified;
        public ICollection<ElementId> GetDeletedElementIds() => _deleted;
    }
}
