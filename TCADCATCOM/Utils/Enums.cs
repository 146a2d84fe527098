namespace TCADCATCOM.Utils
{
    /// <summary>
    /// What a command / tree item / stored catalog entry refers to. The halves of the program
    /// name the Revit instance and the Revit type in several ways; those names are one value.
    /// </summary>
    public enum RvtCmdType
    {
        Instance,
        Type,
        Category,
        Catalog,
        RvtElement,
        Key,
        Selected,
        TypeSelect,
        InstanceSelect,
        GetInstanceCatalogInfo,
        GetTypeCatalogInfo,
        RvtFamily,
        RvtInstance = Instance,
        RvtType = Type,
        AddCatalogInstance = Instance,
        AddCatalogType = Type,
        Экземпляр = Instance,
        Типоразмер = Type,
    }

    /// <summary>Which Revit elements a calculation / selection takes.</summary>
    public enum GetRvtElementsRule
    {
        VisibleMembers,
        SelectedOnly,
        AllDocElements,
        All,
        AllRvt,
        VisEls,
        SelEls,
        SelectedElmnts,
        SelectedRvtElmnts,
        AsigmentedRvtElmnts,
        NotAsigmentedRvtElmnts,
        WithoutDataRvtElmnts,
        SpExtCatElmntIdRvtElmnts,
    }

    public enum IconSourceType
    {
        /// <summary>A png resource of the add-in assembly (resources/img/{name}.png).</summary>
        PngRsrc,
        /// <summary>An image file in the add-in's image folder.</summary>
        File,
    }

    public static class QuickLang
    {
        public static string CannotFindImg = "Cannot find image: ";
    }

    public static class ByteConst
    {
        public static string StringTB = "\t";
    }

    public static class GlobalVariables
    {
        /// <summary>The unit type chosen when a catalog unit has no Revit calculation.</summary>
        public static string UI_NONE_UNIT = "none";
    }

    public static class RibbonPushButtonHelper
    {
        /// <summary>Ribbon captions: words of a line are kept apart by single spaces, lines trimmed.</summary>
        public static string NormalizeButtonCmdText(string text)
        {
            var lines = (text ?? string.Empty).Replace("\r", string.Empty).Split('\n');
            for (int i = 0; i < lines.Length; i++)
                lines[i] = string.Join(" ", lines[i].Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
            return string.Join("\n", lines);
        }
    }
}
