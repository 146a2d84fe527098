namespace RENTERIX
{
    /// <summary>
    /// Folder names under the add-in directory.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Where AppSettingsSrv keeps app_settings.json.
        /// </summary>
        public const string APPSETTINGS_FOLDER = "settings";
    }

    /// <summary>
    /// Property names the tree view models raise PropertyChanged with.
    /// </summary>
    public static class Const
    {
        public const string ResourceString_NodesColl = "NodesColl";
        public const string ResourceString_CurrentCriteria = "CurrentCriteria";
        public const string ResourceString_Title = "Title";
        public const string ResourceString_IsVisible = "IsVisible";
        public const string ResourceString_Data = "Data";
        public const string ResourceString_Parent = "Parent";
        public const string ResourceString_Children = "Children";
        public const string ResourceString_IsHasError = "IsHasError";
        public const string ResourceString_IsMatch = "IsMatch";
        public const string ResourceString_IsExpanded = "IsExpanded";
    }
}

namespace RENTERIX.PL.Constants
{
    public static class ComVarables
    {
        /// <summary>
        /// The argument of MainVM.ShowCatBrowserCmd that makes the catalog browser reload its tree.
        /// </summary>
        public const string SHOW_CAT_BROWSER_RESET = "SHOW_CAT_BROWSER_RESET";
    }
}
