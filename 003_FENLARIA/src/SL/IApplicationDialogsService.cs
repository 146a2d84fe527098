/*
 * Declares the user-facing dialogs: typed dialog windows, save, open and folder pickers returning
 * a path string, message boxes by severity, a yes/no question, and group-handling prompts.
 */
using System.Windows;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.PL.Windows;

namespace FENLARIA.SL
{
    public interface IApplicationDialogsService
    {
        /// <summary>
        /// Generic over BaseDialogWindow subclasses and returns the window instance. The data
        /// context, owner and extra data are all optional, and the params array allows any number
        /// of extra values, including none.
        /// </summary>
        T ShowWindow<T>(
            object? dataContext = null,
            Window? owner = null,
             params object?[] data) 
            where T : BaseDialogWindow;
        public string ShowSaveFileDialog(string title, string fileName, string initialDirectory, string filter);
        public string ShowLoadFileDialog(
            string title, 
            bool checkFileExist, 
            bool checkPathExist, 
            bool multiselect, 
            string initialDirectory, 
            string filter);

        public string ShowFolderBrowserDialog(
            string description, 
            bool showNewFolderButton);

        
        /// <summary>
        /// Two overloads: one message, or two separate messages.
        /// </summary>
        void Info(string msg);
        void Info(string msg, string msg2);
        void Warning(string msg);
        void Error(string msg);

        bool QuestionYesNo(string msg);
        
        // פונקציה לתצוגת דיאלוג טיפול בקבוצות
        GroupHandlingOption ShowGroupHandlingDialog(int groupCount, int nestedGroupCount);
        
        // פונקציה להצגת מסר מידע על טיפול בקבוצות
        void ShowGroupProcessingInfo(GroupProcessingResult result);
    }
}
