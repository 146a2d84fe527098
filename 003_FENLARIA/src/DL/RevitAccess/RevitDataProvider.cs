/*
 * Turns Revit application events into this provider's own events, and keeps track of the active
 * document, the active UI document and the current selection. The subscriber methods are attached
 * to Revit's view-activated, document-changed, dialog-showing and selection-changed events, and
 * each one raises the matching provider event. View activation updates the document state,
 * refreshes the ribbon button label, and then raises either a switch or an open notification. A
 * selection change rebuilds SelectedElementsUniqueIds in place, so anyone holding that list sees
 * the new contents.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using RevitDataProviderEvents = Autodesk.Revit.DB.Events;
using RevitUIEvents = Autodesk.Revit.UI.Events;
using FENLARIA.SL;
using FENLARIA.DL.Helpers;
using FENLARIA.PL.Pages;
using Autodesk.Revit.UI.Events;
using DialogBoxShowingEventArgs = Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs;
using Selection = Autodesk.Revit.UI.Selection.Selection;
using View = Autodesk.Revit.DB.View;

namespace FENLARIA.DL.RevitAccess
{
    public class RevitDataProvider : IRevitDataProvider
    {
        /// <summary>
        /// Event aggregation provides context between the 2 documents.
        /// </summary>
        public event EventHandler OnDocumentSwitched;

        public event EventHandler OnDocumentOpened;

        /// <summary>
        /// The event rises for any changes in the document.
        /// </summary>
        public event EventHandler<RevitDataProviderEvents.DocumentChangedEventArgs> OnDocumentChanged;
        public event EventHandler<DialogBoxShowingEventArgs> OnDialogBoxShowing;
        public event EventHandler<RevitUIEvents.SelectionChangedEventArgs> OnSelectionChanged;

        private readonly IExternalEventRunner externalEventRunner;
        public IExternalEventRunner ExternalEventRunner => this.externalEventRunner;

        /// <summary>
        /// Set only when views in different documents are switched, and cleared to null on a first
        /// open; activating another view in the same document leaves it unchanged.
        /// </summary>
        public Document PreviousDocument { get; set; }
        public Document ActiveDocument { get; set; }
        public UIDocument ActiveUIDocument { get; set; }
        public bool IsFamilyDocument { get; set; }

        private List<string> _selectedElementsUniqueIds = new List<string>();

        public List<string> SelectedElementsUniqueIds
        {
            get => _selectedElementsUniqueIds;
            // After a replacement, later selection changes clear and refill the assigned list
            // rather than the original one.
            set => _selectedElementsUniqueIds = value;
        }

        public RevitDataProvider(IExternalEventRunner externalEventRunner)
        {
            this.externalEventRunner = externalEventRunner;
        }

        public void OnViewActivatedSubscriber(object sender, ViewActivatedEventArgs e)
        {
            LogSrv.Instance.Info($"OnViewActivatedSubscriber");
            // Only reads the pane state, so it runs before the document fields are updated.
            EnableOpenViewInManager();

            ActiveDocument = e.Document;
            IsFamilyDocument = ActiveDocument.IsFamilyDocument;

            // Prefer ActiveUIDocument when available
            if (sender is UIApplication uiApp)
            {
                ActiveUIDocument = uiApp.ActiveUIDocument;
            }

            var prevDocument = e.PreviousActiveView?.Document;
            var curDocument = e.CurrentActiveView.Document;

            // For example, activating a family view while a project view was active gives two
            // different documents, which counts as a switch. Moving between two views of the same
            // document raises neither event.
            if (prevDocument != null &&
                !prevDocument.Equals(curDocument))
            {
                // We are switching between Project and Family Editor
                PreviousDocument = prevDocument;
                OnDocumentSwitched?.Invoke(this, e);
                return;
            }

            // The previous view is null when there was no earlier active view to compare against.
            if (prevDocument == null)
            {
                // We are first time opening the FE document from the 
                // Revit Project document
                PreviousDocument = null;
                OnDocumentOpened?.Invoke(this, e);
            }
        }

        public void OnDocumentChangedSubscriber(
            object sender,
            Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            OnDocumentChanged?.Invoke(this, e);
        }

        public void OnDialogBoxShowingSubscriber(
            object sender,
            DialogBoxShowingEventArgs e)
        {
            OnDialogBoxShowing?.Invoke(this, e);
        }

        /// <summary>
        /// Gets element's unique Ids and sends it to the UI and the manager.
        /// </summary>
        public void OnSelectionChangedSubscriber(object sender, RevitUIEvents.SelectionChangedEventArgs e)
        {
            // If the sender is not a UIApplication, the method returns early, so the previous
            // selection list and its event stay untouched.
            if (!(sender is UIApplication uiApp)) return;

            var uiDoc = uiApp.ActiveUIDocument;
            // try getting documents
            Document document = uiDoc?.Document;
            Selection selection = uiDoc?.Selection;
            var elementIds = selection?.GetElementIds();

            // The list is cleared before the null check, so a missing document or selection leaves
            // it empty, and no event is raised in that case.
            SelectedElementsUniqueIds.Clear();

            if (document == null || elementIds == null) return;

            foreach (var eId in elementIds)
            {
                string uniqueId = null;

                Element selectedElement = document.GetElement(eId);

                if (selectedElement == null) continue;

                // Only areas, views, viewports and area tags produce an id; every other element
                // type is skipped. An area tag is mapped to the area it tags, so selecting an area
                // together with its tag yields one id, because of the Contains check below.
                switch (selectedElement)
                {
                    case Area area:
                        uniqueId = area.UniqueId;
                        break;
                    case View view:
                        uniqueId = view.UniqueId;
                        break;
                    case Viewport viewport:
                        uniqueId = viewport.UniqueId;
                        break;
                    case AreaTag areaTag:
                        Area taggedArea = areaTag.Area;
                        if (taggedArea != null)
                            uniqueId = taggedArea.UniqueId;
                        break;
                }

                if (!string.IsNullOrEmpty(uniqueId) &&
                    !SelectedElementsUniqueIds.Contains(uniqueId))
                {
                    SelectedElementsUniqueIds.Add(uniqueId);
                }
            }
            // The sender is the shared id list, not this provider, so handlers must read the ids
            // from the sender.
            OnSelectionChanged?.Invoke(SelectedElementsUniqueIds, e);
        }

        /// <summary>
        /// Both branches use the CreatingLabel resource; the second text is the CloseViewInManager
        /// resource when MainPanel is shown, and the OpenViewInManager resource otherwise.
        /// </summary>
        private static void EnableOpenViewInManager()
        {
            var pane = DockablePaneService.Instance.Get<MainPanel>();
            if (!pane.IsShown())
                DockablePaneService.Instance.SetRibbonButtonName(
                     ResourceEmbeddedSrv.Instance.GetResource("CreatingLabel"),
                     ResourceEmbeddedSrv.Instance.GetResource("OpenViewInManager"));
            else
                DockablePaneService.Instance.SetRibbonButtonName(
                    ResourceEmbeddedSrv.Instance.GetResource("CreatingLabel"),
                    ResourceEmbeddedSrv.Instance.GetResource("CloseViewInManager"));

        }
    }
}
