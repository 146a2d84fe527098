/*
 * Checks the add-in's license by loading a protection assembly at run time and calling its check
 * method through dynamic binding. GetLicense gets an instance from GetManager. GetManager finds
 * the assembly's folder through GetLicenseFoulder, which reads that folder from a .lic file via
 * GetLicenseFoulPath and ReadText, and falls back to the add-in's own directory. A passed check is
 * cached in licenseOk. Errors are caught, logged and shown through ShowWarnDialog instead of
 * reaching the caller.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FENLARIA.SL;

namespace FENLARIA
{
    public class Protection
    {
        //------------------------------------------
        #region TCADPROT
        //------------------------------------------
        private const string ProductId = "79A8B5F9-D96E-4FB7-B370-0C25AA8A64BF";
        private static string Name = Protect.Code;
        private static string LicenseKey = "<LICENSE_KEY>";
        /// <summary>
        /// Namespace-qualified type looked up in the loaded assembly; if it doesn't match, GetType
        /// returns null, Activator.CreateInstance throws, and the catch in GetLicense reports it.
        /// </summary>
        private static string ProtectionTypeName = "TCADPROT.Protection";
        private const string AppName = "LorriTo Auto Area";
        /// <summary>
        /// Used in GetManager to look the method up by its four-parameter signature; the call in
        /// GetLicense binds to the method by name at run time.
        /// </summary>
        private static string LicenseMethodName = "CMGanvTYZ";
        private static string VendorCode = "<VENDOR_CODE>";
        private static string ProtectionDllName = "TCADPROT.dll";

        private static LicFilePath licFilePath;

        /// <summary>
        /// Set only on success and never reset, so a failed check is retried on each call while a
        /// passed one is not.
        /// </summary>
        private static bool licenseOk = false;

        /// <summary>
        /// Logs the text as an error first, so the message is kept whatever the user does with the
        /// dialog.
        /// </summary>
        public static void ShowWarnDialog(string content)
        {
            LogSrv.Instance.Error(content);
            TaskDialog dialog = NewTaskDialog();
            dialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            dialog.MainContent = content;
            dialog.CommonButtons = TaskDialogCommonButtons.Ok;
            dialog.Show();
        }

        private static TaskDialog NewTaskDialog() => new TaskDialog("Auto-Area")
        {
            TitleAutoPrefix = false,
            Id = "TaskDialog_Performance_Warning"
        };

        public static bool GetLicense()
        {
            var result = false;
            if (licenseOk)
                return true;
            try
            {
                var manager = GetManager();
                // The call takes an empty list and false as its last two arguments; any exception
                // here, including a failed run-time bind, goes to the catch and the method returns
                // false.
                result = manager.CMGanvTYZ(Name, LicenseKey, new List<string>(), false);
                if (result == true)
                {
                    licenseOk= true;
                }
            }
            catch (Exception ex)
            {
                ShowWarnDialog(ResourceEmbeddedSrv.Instance.GetResource("lm_titlei_HW") + "\r\n" + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returned as dynamic so the caller can call the protection type's method without a
        /// compile-time reference to that assembly.
        /// </summary>
        private static dynamic GetManager()
        {
            var fn = Path.Combine(GetLicenseFoulder(), ProtectionDllName);
            var protectDll = Assembly.LoadFrom(fn);
            var t = protectDll.GetType(ProtectionTypeName);
            var m = t.GetMethod(LicenseMethodName, new Type[] { typeof(string), typeof(string), typeof(List<string>), typeof(bool) });
            dynamic licenseManager = Activator.CreateInstance(t);
            return licenseManager;
        }
        private static string GetLicenseFoulder()
        {
            var licFilePath = string.Empty;
            try
            {
                // A relative folder, so the .lic file is resolved against the process's current
                // directory.
                var filePath = "lic_file_path";
                if (filePath != null)
                {
                    licFilePath = GetLicenseFoulPath(filePath);
                }

                // Thrown into its own catch so an empty result takes the same fallback as a
                // missing file.
                if (string.IsNullOrEmpty(licFilePath))
                {
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("lm_titlei_S2T3"));
                }
            }
            catch (Exception ex)
            {
                ShowWarnDialog(ResourceEmbeddedSrv.Instance.GetResource("lm_titlei_NF") + "\r\n" + ex.Message);
                licFilePath = Protection.AssemblyDirectory;
                LogSrv.Instance.Warn("AUTO-AREA | License Folder defult=" + licFilePath);
            }

            return licFilePath;
        }
        /// <summary>
        /// The .lic file must hold exactly one line, the folder path. Zero lines or several give an
        /// empty result and the caller falls back. A single path followed by one line break still
        /// reads as one line.
        /// </summary>
        private static string GetLicenseFoulPath(string folderPath)
        {
            var result = string.Empty;
            // Example: "LorriTo Auto Area_79A8B5F9-D96E-4FB7-B370-0C25AA8A64BF.lic".
            var filename = Path.Combine(folderPath, string.Format("{0}_{1}.lic", AppName, ProductId));
            var licFile = ReadText(filename);
            if (licFile.Count == 1)
            {
                result = licFile[0];
            }

            return result;
        }

        /// <summary>
        /// A missing file or folder throws here; GetLicenseFoulder catches it.
        /// </summary>
        private static List<string> ReadText(string filename)
        {
            var lines = new List<string>();
            return File.ReadAllLines(filename, Encoding.UTF8).ToList();
        }

        private static string GetFN()
        {
            var license = string.Empty;
            license = string.Format("{0}_{1}.lic", Name, LicenseKey);
            return license;
        }
        /// <summary>
        /// The directory from whence our executing assembly resides.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }
        #endregion       

    }

    /// <summary>
    /// Holds a license-folder path; SetDefault points it at the add-in assembly's directory.
    /// </summary>
    public class LicFilePath
    {
        private string m_PathToLicDir;
        public string PathToLicDir
        {
            get
            {
                return this.m_PathToLicDir;
            }

            set
            {
                this.m_PathToLicDir = value;
            }
        }


        public LicFilePath()
        {
        }

        public void SetDefault()
        {
            this.PathToLicDir = Protection.AssemblyDirectory;
        }
    }
}
