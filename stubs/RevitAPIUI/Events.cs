// Stand-in for Revit's UI API (RevitAPIUI.dll): the arguments of the UI events.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public partial class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, View previousActiveView, View currentActiveView)
        {
            Document = document;
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }

    public partial class DialogBoxShowingEventArgs : EventArgs
    {
        public DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }

        public string DialogId { get; }

        /// <summary>The result a handler chose instead of showing the dialog; 0 when none did.</summary>
        public int OverriddenResult { get; private set; }

        public bool OverrideResult(int resultCode)
        {
            OverriddenResult = resultCode;
            return true;
        }
    }

    public partial class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        public TaskDialogShowingEventArgs(string dialogId) : base(dialogId) { }
    }

    public partial class SelectionChangedEventArgs : EventArgs
    {
    }
}
