using System;
using System.IO;
using System.Reflection;
using RENTERIX.SL;

namespace RENTERIX
{
    /// <summary>
    /// Asks the licence library TCADPROT.dll, loaded at run time from the add-in folder. Without
    /// the library, or when it throws, every check answers false.
    /// </summary>
    internal class Protection
    {
        private const string ProtectionDllName = "TCADPROT.dll";
        private const string ProtectionTypeName = "TCADPROT.Protection";

        internal static bool GetLicense()
        {
            return Call(nameof(GetLicense));
        }

        internal static bool ShowRegistrationForm()
        {
            return Call(nameof(ShowRegistrationForm));
        }

        private static bool Call(string methodName)
        {
            try
            {
                var protectDll = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(Protection).Assembly.Location), ProtectionDllName));
                var t = protectDll.GetType(ProtectionTypeName, true);
                return (bool)t.GetMethod(methodName).Invoke(Activator.CreateInstance(t), null);
            }
            catch (Exception ex)
            {
                LogSrv.App.ERR($"{ProtectionDllName}: {ex.Message}");
                return false;
            }
        }
    }
}
