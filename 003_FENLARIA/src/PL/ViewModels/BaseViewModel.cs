using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FENLARIA.PL.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        /// <summary>
        /// Returns "Title" when called from inside the getter or setter of Title.
        /// </summary>
        public string GetPropertyName([CallerMemberName] string propertyName = "")
        {
            return propertyName;
        }
    }
}
