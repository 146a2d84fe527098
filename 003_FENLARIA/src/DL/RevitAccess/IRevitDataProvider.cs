using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;

using FENLARIA.DL.Helpers;

namespace FENLARIA.DL.RevitAccess
{
    /// <summary>
    /// Contract exposing the active Revit document, the current selection and document and
    /// selection events to the rest of the add-in.
    /// </summary>
    public interface IRevitDataProvider
    {
        /// <summary>
        /// Opened and switched events carry no document, so listeners read the new state from
        /// ActiveDocument and the related properties.
        /// </summary>
        event EventHandler<DocumentChangedEventArgs> OnDocumentChanged;
        event EventHandler OnDocumentOpened;
        event EventHandler OnDocumentSwitched;
        event EventHandler<DialogBoxShowingEventArgs> OnDialogBoxShowing;
        event EventHandler<SelectionChangedEventArgs> OnSelectionChanged;

        public IExternalEventRunner ExternalEventRunner { get; }
        /// <summary>
        /// Documento anterior activo
        /// </summary>
        public Document PreviousDocument { get; set; }
        /// <summary>
        /// Documento activo Revit
        /// </summary>
        public Document ActiveDocument { get; set; }
        /// <summary>
        /// Documento de interfaz activo Revit
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }
        /// <summary>
        /// Indica si el documento activo es un documento de familia
        /// </summary>
        public bool IsFamilyDocument { get; set; }
        /// <summary>
        /// UniqueIds de los elementos seleccionados en el documento activo.
        /// </summary>
        public List<string> SelectedElementsUniqueIds { get; set; }
        /// <summary>
        /// These match Revit event handler signatures, so they can be attached directly to Revit
        /// events.
        /// </summary>
        void OnViewActivatedSubscriber(object sender, ViewActivatedEventArgs e);
        void OnDocumentChangedSubscriber(object sender, DocumentChangedEventArgs e);
        void OnDialogBoxShowingSubscriber(object sender, DialogBoxShowingEventArgs e);
        void OnSelectionChangedSubscriber(object sender, SelectionChangedEventArgs e);
    }
}
