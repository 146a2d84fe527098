using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace FENLARIA.PL.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        /// <summary>
        /// Returns "Title" when called from inside set_Title, and an empty string from anywhere
        /// else.
        /// </summary>
        public string GetPropertyName()
        {
            var stackTrace = new StackTrace();
            MethodBase methodBase = stackTrace.GetFrame(1)?.GetMethod();
            if (methodBase != null && methodBase.IsSpecialName && methodBase.Name.StartsWith("set_"))
                return methodBase.Name.Substring(4);
            return string.Empty;
        }
    }
}
