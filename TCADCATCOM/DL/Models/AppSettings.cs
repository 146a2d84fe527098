using System.IO;
using Newtonsoft.Json;
using TCADCATCOM.Utils;

namespace TCADCATCOM.DL.Models
{
    /// <summary>settings\app_settings.json.</summary>
    public class AppSettings
    {
        /// <summary>Warning shown when the active document is not the one a report was made for.</summary>
        public static string DocNotMatchCatMsg = "Активным является чужой документ. '{0}'";

        public ActiveCatalog ActiveCatalog { get; set; } = new ActiveCatalog();
        public bool IsRTL { get; set; }
        public bool IsCalcViewRTL { get; set; }
        public GetRvtElementsRule SelectionType { get; set; } = GetRvtElementsRule.VisEls;
        public bool IsShowId { get; set; } = true;
        public bool IsShowItemCategoryName { get; set; }
        public bool IsOnSelectShowOrSelectElements { get; set; }
        public double BrowserFontSize { get; set; } = 12d;
        public string CatalogsRootPath { get; set; } = string.Empty;
        /// <summary>Base address of the catalog web service (catalog and catalog/info below it).</summary>
        public string WebServiceUrl { get; set; } = "https://api.contoso.example:8443/";

        public AppSettings CreateDefault()
        {
            return new AppSettings();
        }
    }

    /// <summary>The catalog the browser opens with.</summary>
    public class ActiveCatalog
    {
        public string Uid { get; set; } = string.Empty;
    }

    /// <summary>The Revit document a calculation or selection belongs to.</summary>
    public class ActiveViewDocument
    {
        public string Title { get; set; } = string.Empty;
        public string PathName { get; set; } = string.Empty;

        public ActiveViewDocument(Autodesk.Revit.DB.Document doc)
        {
            Title = doc.Title;
            PathName = doc.PathName;
        }

        public bool IsEqual(ActiveViewDocument other)
        {
            return other != null && other.PathName == PathName && other.Title == Title;
        }

        public string GetDocName()
        {
            return string.IsNullOrEmpty(PathName) ? Title : Path.GetFileName(PathName);
        }

        public string GetDocNameWithoutExtension()
        {
            return Path.GetFileNameWithoutExtension(GetDocName());
        }
    }

    /// <summary>A room and the ids of the elements (and their catalog elements) it holds.</summary>
    public class RoomRvt
    {
        public System.Collections.Generic.List<long> ElmntIdColl { get; set; } = new System.Collections.Generic.List<long>();
        public System.Collections.Generic.List<string> CatElmntIdColl { get; set; } = new System.Collections.Generic.List<string>();

        public bool IsRoomContainElmnt(long elmntId)
        {
            return ElmntIdColl.Contains(elmntId);
        }
    }
}
