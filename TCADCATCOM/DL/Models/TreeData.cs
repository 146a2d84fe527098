/*
 * Declares the data shapes of the catalog browser: a folder tree read from disk, the selection
 * tree of Revit objects with their catalog item ids, catalog entries stored on elements, and
 * records of entries the catalog does not declare. Only the folder tree has behaviour:
 * constructing a TreeDirectoryData walks the disk recursively at once, while the other types are
 * filled by their callers through setters or constructors. RvtProjCatalogData and RvtFamily have
 * no members.
 */
using System.Collections.Generic;
using System.IO;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.Utils;

namespace TCADCATCOM.DL.Models
{
    /// <summary>A node of the catalogs folder tree.</summary>
    public abstract class TreeFileSysData
    {
        /// <summary>
        /// Name is the last path segment and FullName the absolute path, both copied from the
        /// DirectoryInfo or FileInfo at construction.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
    }

    public class TreeDirectoryData : TreeFileSysData
    {
        /// <summary>
        /// Holds sub-folders first, then files, each group in the order GetDirectories and GetFiles
        /// return them.
        /// </summary>
        public List<TreeFileSysData> Childs { get; set; } = new List<TreeFileSysData>();

        /// <summary>Reads the folder with its sub-folders and files.</summary>
        public TreeDirectoryData(DirectoryInfo dir)
        {
            Name = dir.Name;
            FullName = dir.FullName;
            // The recursion reads the whole subtree during construction; if any folder cannot be
            // listed, the exception propagates up through every enclosing constructor and no tree
            // is returned.
            foreach (var d in dir.GetDirectories()) Childs.Add(new TreeDirectoryData(d));
            // Files become leaves; only folders nest further.
            foreach (var f in dir.GetFiles()) Childs.Add(new TreeFileData(f));
        }
    }

    public class TreeFileData : TreeFileSysData
    {
        public TreeFileData(FileInfo file)
        {
            Name = file.Name;
            FullName = file.FullName;
        }
    }

    /// <summary>Selected Revit objects with their catalog items, by category / type / instance.</summary>
    public class SelectedCatalogTreeViewItem
    {
        public List<SelectedTreeViewItem> SelectedTreeViewItems { get; set; } = new List<SelectedTreeViewItem>();
    }

    public class SelectedTreeViewItem
    {
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Two identifier kinds are kept: RvtObjId is the numeric element id, while Type_Uid and
        /// Inst_UId hold string unique ids.
        /// </summary>
        public long RvtObjId { get; set; }
        public string Type_Uid { get; set; } = string.Empty;
        public string Inst_UId { get; set; } = string.Empty;
        public string Inst_Category_Name { get; set; } = string.Empty;
        public string Type_FamilyName { get; set; } = string.Empty;
        public string Type_Name { get; set; } = string.Empty;
        public List<CatalogItem> CatalogIds { get; set; } = new List<CatalogItem>();
        public List<SelectedTreeViewItem> Childs { get; set; } = new List<SelectedTreeViewItem>();
    }

    public class CatalogItem
    {
        /// <summary>
        /// The parameterless constructor leaves Id empty; the other one sets it.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        public CatalogItem()
        {
        }

        public CatalogItem(string id)
        {
            Id = id;
        }
    }

    /// <summary>A catalog entry stored on a Revit element.</summary>
    public class RvtData
    {
        public string CatalogUid { get; set; } = string.Empty;
        public string CatalogElementId { get; set; } = string.Empty;
    }

    public class MappingElements
    {
        public List<RvtData> RvtAttachedInst { get; set; } = new List<RvtData>();
        public List<RvtData> RvtAttachedType { get; set; } = new List<RvtData>();
    }

    /// <summary>The catalog data of a project (GetProjectData returns it unfilled).</summary>
    public class RvtProjCatalogData
    {
    }

    public class RvtCategory
    {
        public string Name { get; set; } = string.Empty;
    }

    public class RvtFamily
    {
    }

    /// <summary>An element carrying a catalog entry that the catalog does not declare.</summary>
    public class NotDeclaredCatItem
    {
        public string CategoryName { get; set; }
        public string FamilyName { get; set; }
        public string TypeName { get; set; }
        public long InstId { get; set; }
        public string InstUid { get; set; }
        public string TypeUid { get; set; }
        public RvtCmdType RvtCmdType { get; set; }
        public CatalogElement CatalogElement { get; set; }

        /// <summary>
        /// Every argument is stored as given with no checks, so null strings or a null
        /// catalogElement stay null, unlike the empty-string defaults of the other models.
        /// </summary>
        public NotDeclaredCatItem(string categoryName, string familyName, string typeName, long instId, string instUid, string typeUid, RvtCmdType rvtCmdType, CatalogElement catalogElement)
        {
            CategoryName = categoryName;
            FamilyName = familyName;
            TypeName = typeName;
            InstId = instId;
            InstUid = instUid;
            TypeUid = typeUid;
            RvtCmdType = rvtCmdType;
            CatalogElement = catalogElement;
        }
    }
}
