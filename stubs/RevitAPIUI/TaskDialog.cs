// Stand-in for Revit's UI API (RevitAPIUI.dll): the task dialog, written to the console instead of shown.
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    public enum TaskDialogIcon { TaskDialogIconNone, TaskDialogIconWarning, TaskDialogIconError, TaskDialogIconInformation }

    public partial class TaskDialog
    {
        private readonly SortedDictionary<TaskDialogCommandLinkId, string> _commandLinks = new SortedDictionary<TaskDialogCommandLinkId, string>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public string Id { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string FooterText { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public bool AllowCancellation { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => AddCommandLink(id, mainContent, null);

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent)
            => _commandLinks[id] = supportingContent == null ? mainContent : mainContent + " - " + supportingContent;

        /// <summary>
        /// Raises DialogBoxShowing first: a handler's override is the answer. Otherwise the dialog is
        /// printed and answered with its first command link, else its first common button, else Close.
        /// </summary>
        public TaskDialogResult Show()
        {
            var args = new TaskDialogShowingEventArgs(Id);
            UIApplication.Current?.OnDialogBoxShowing(args);
            if (args.OverriddenResult != 0)
                return (TaskDialogResult)args.OverriddenResult;

            // TitleAutoPrefix is never read, so the title is printed exactly as set. Revit puts
            // the add-in's name in front of the title when that flag is true.
            Console.WriteLine($"[TaskDialog {Id}] {Title}: {MainInstruction} {MainContent} {FooterText}".TrimEnd());
            foreach (var link in _commandLinks)
                Console.WriteLine($"  {link.Key}: {link.Value}");
            TaskDialogResult result = TaskDialogResult.Close;
            if (_commandLinks.Count > 0)
                foreach (var link in _commandLinks) { result = (TaskDialogResult)link.Key; break; }
            else
                foreach (TaskDialogCommonButtons button in Enum.GetValues(typeof(TaskDialogCommonButtons)))
                    if (button != TaskDialogCommonButtons.None && CommonButtons.HasFlag(button))
                    {
                        result = (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), button.ToString());
                        break;
                    }
            Console.WriteLine($"  -> {result}");
            return result;
        }
    }
}
