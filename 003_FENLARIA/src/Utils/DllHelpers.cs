using System;
using System.IO;
using System.Reflection;
using FENLARIA.SL;

namespace FENLARIA.Utils
{
    public static class DllHelpers
    {
	    public static string AssemblyDirectory
	    {
	        get
            {
	            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
	    }

	    /// <summary>
	    /// dllName must be a bare file name with extension, because it is resolved in this
	    /// assembly's folder and compared exactly with loaded module names.
	    /// </summary>
	    public static void Load(string dllName)
        {
            try
            {
                var dll = Path.GetFullPath(Path.Combine(AssemblyDirectory, dllName));
                
                // An already loaded copy wins, so a second version of the same module never enters
                // the domain.
                if (IsExistsDll(dllName, out Assembly assembly))
                {
                    LogSrv.Instance.Warn($"Warning! Skip load version of {dllName} using {assembly.Location}");
                }
                else
                {
                    Assembly.LoadFrom(dll);
                }

            }
            catch (Exception ex)
            {
                // Load failures are only logged; the caller gets no signal.
                LogSrv.Instance.Error($"Error to load dll = {dllName} msg.ex={ex.Message}");
            }
        }

        private static bool IsExistsDll(string dllName, out Assembly assembly)
        {
            var moduleName = dllName;
            // Get list of assemblies are already load to memory
            // Let say your application is referring to some assemblies and these referred assemblies are referred by other applications also.
            // Then we should ensure of not loading another copy of the assembly
            foreach (var Asmbl in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (Asmbl.ManifestModule.Name == moduleName)
                {
                    assembly = Asmbl;
                    return true;
                }
            }

            assembly = null;
            return false;
        }
    }
}
