using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TCADCATCOM.SL;

namespace TCADCATCOM.Utils
{
    public static class DllHelper
    {
        /// <summary>Loads a dll lying beside the add-in, unless an assembly of that name is loaded already.</summary>
        public static void Load(string dllName, ILogSrv log)
        {
            try
            {
                string dir = Path.GetDirectoryName((Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly()).Location);
                string dll = Path.GetFullPath(Path.Combine(dir, dllName));
                string name = Path.GetFileNameWithoutExtension(dllName);
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
                if (loaded != null)
                    log?.WRN($"Skip load of {dllName}: using {loaded.Location}");
                else
                    Assembly.LoadFrom(dll);
            }
            catch (Exception ex)
            {
                log?.ERR($"Error to load dll = {dllName} msg.ex={ex.Message}");
            }
        }
    }
}
