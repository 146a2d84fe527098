/*
 * Keeps one set of mapping rules in a static field shared by every instance, loads and saves it as
 * calcsettings.json beside the executing assembly, and answers lookups against it. Changes made by
 * AddNewRule stay in memory until SaveMappingRules writes them, and LoadMapingFile replaces
 * whatever is held with the file's contents.
 */
using TCADCATCOM.SL;
using System.IO;
using System.Linq;
using TCADCATCOM.DL.Models.CalcSettings;
using System;
using System.Windows;

namespace RENTERIX.SL;

public class CalcMapinRulesSrv : ICalcMapinRulesSrv
{
    private static MappingRules model = new MappingRules();

    public void LoadMapingFile()
    {
        model = HostApp.IHstApp.GetService<IJsonSrv>().Read<MappingRules>(GetMappingFilePath());
    }

    public void SaveMappingRules()
    {
        HostApp.IHstApp.GetService<IJsonSrv>().Write(model, GetMappingFilePath());
    }

    private string GetMappingFilePath()
    {
        string filePath = string.Empty;
        filePath = Path.Combine(AssemblyDirectory, "calcsettings.json");
        return filePath;
    }

    /// <summary>
    /// Путь к директори сборки
    /// взят тут: https://stackoverflow.com/a/283917/11529743
    /// </summary>
    private static string AssemblyDirectory
    {
        get
        {
            // The location goes through Uri and is unescaped so that escapes such as %20 in the
            // path become literal characters again before the directory name is taken.
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
            UriBuilder uri = new UriBuilder(new Uri(codeBase));
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
    }

    public MappingRules GetMapingFile()
    {
        return model;
    }

    public void AddNewRule(RuleElement ruleElement)
    {
        // A rule is identified by category, family and type together, compared with case-sensitive
        // string Equals.
        var ruleElementFromMap = model.RuleElements.Find(x => x.CategoryName.Equals(ruleElement.CategoryName) && x.FamilyName.Equals(ruleElement.FamilyName) && x.TypeName.Equals(ruleElement.TypeName));

        if (ruleElementFromMap == null)
        {
            model.RuleElements.Add(ruleElement);
        }
        else
        {
            // On a match only the first catalog element of the incoming rule is used; it is
            // appended unless one with the same CatalogUid and CatalogElementId already exists,
            // and the incoming rule's other fields are ignored. First() throws if the incoming
            // rule has no catalog elements.
            var catalogElement = ruleElementFromMap.CatalogElements.Find(x => x.CatalogUid.Equals(ruleElement.CatalogElements.First().CatalogUid) && x.CatalogElementId.Equals(ruleElement.CatalogElements.First().CatalogElementId));
            if (catalogElement == null)
                ruleElementFromMap.CatalogElements.Add(ruleElement.CatalogElements.First());
        }
    }

    public RuleElement FindRuleElement(string categoryName, string familyName, string typeName)
    {
        var result = model.RuleElements.Find(x => x.CategoryName.Equals(categoryName) && x.FamilyName.Equals(familyName) && x.TypeName.Equals(typeName));
        // A miss returns a new empty RuleElement rather than null, so callers must tell a miss
        // apart by its contents.
        if (result == null)
            return new RuleElement();
        else
            return result;
    }

    public RuleElement FindRuleElementByTypeUID(string rvtTypeUID)
    {
        var result = model.RuleElements.Find(x => x.RvtTypeUID.Equals(rvtTypeUID));
        if (result == null)
            return new RuleElement();
        else
            return result;
    }
}
