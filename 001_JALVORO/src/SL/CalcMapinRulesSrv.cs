using System;
using System.IO;
using System.Linq;
using TCADCATCOM;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.SL;
using TCADCATCOM.SL.CalcSettings;
using TCADCATCOM.SL.ExtAppsSrv.Base;

namespace RENTERIX.SL
{
    /// <summary>
    /// Service that reads, saves and manage rules for catalog mapping.
    /// </summary>
    public class CalcMapinRulesSrv : ICalcMapinRulesSrv
    {
        /// <summary>
        /// Static, so every instance of the service shares one set of rules; loading replaces it
        /// for all of them.
        /// </summary>
        private static MappingRules _mapping = new MappingRules();
        /// <summary>
        /// Mapping file name.
        /// </summary>
        private const string _fileName = "app_mapping.json";
        /// <summary>
        /// Loads Mapping file
        /// </summary>
        public void LoadMapingFile()
        {
            var reads = HostApp.IHstApp.GetService<IJsonSrv>();
            // Replaces the whole in-memory set, dropping any rules added since the last save.
            _mapping = reads.Read<MappingRules>(GetFilePath());
        }
        /// <summary>
        /// Save actual mapping file.
        /// </summary>
        public void SaveMappingRules()
        {
            var reads = HostApp.IHstApp.GetService<IJsonSrv>();
            reads.Write<MappingRules>(_mapping, GetFilePath());
        }

        /// <summary>
        /// Finds full filepath
        /// </summary>
        /// <returns></returns>
        private string GetFilePath()
        {
            // The file name comes from PathFinder, not from _fileName.
            return Path.Combine(AssemblyDirectory, PathFinder.Files.AppMappingRulesJsonFileNme);
        }

        /// <summary>
        /// Directory of the executing assembly.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                // Going through UriBuilder and unescaping turns the location into a plain
                // directory path even when it holds spaces or other escaped characters.
                UriBuilder uri = new UriBuilder(new Uri(System.Reflection.Assembly.GetExecutingAssembly().Location));
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Gets mapping rules.
        /// </summary>
        /// <returns></returns>
        public MappingRules GetMapingFile()
        {
            return _mapping;
        }

        /// <summary>
        /// Adds new rule.
        /// </summary>
        /// <param name="ruleElement"></param>
        public void AddNewRule(RuleElement ruleElement)
        {
            // A rule is keyed by the exact, case-sensitive match of category, family and type
            // names; a null name on a stored rule throws here.
            RuleElement element = _mapping.RuleElements.Find(x => x.CategoryName.Equals(ruleElement.CategoryName) &&
                                                             x.FamilyName.Equals(ruleElement.FamilyName) &&
                                                             x.TypeName.Equals(ruleElement.TypeName));

            if (element == null) //novy element, uloz cely RuleElement
            {
                _mapping.RuleElements.Add(ruleElement);
            }
            else //aktualizuj cataloge
            {
                // Only the first catalog item of the incoming rule is checked and merged; any
                // further items in ruleElement.CatalogElements are ignored, and an empty list
                // makes First() throw.
                if (element.CatalogElements.Find(x => x.CatalogUid.Equals(ruleElement.CatalogElements.First().CatalogUid) && x.CatalogElementId.Equals(ruleElement.CatalogElements.First().CatalogElementId)) == null)
                {
                    element.CatalogElements.Add(ruleElement.CatalogElements.First());//uloz nove (jen prvni prvek)
                }
            }
        }

        /// <summary>
        /// Najde RuleElement podle zadaneho pojmenovani ot category, family, type
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="familyName"></param>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public RuleElement FindRuleElement(string categoryName, string familyName, string typeName)
        {
            // A miss returns a new empty RuleElement rather than null, so callers must check its
            // contents instead of testing for null.
            RuleElement element = _mapping.RuleElements.Find(x => x.CategoryName.Equals(categoryName) &&
                                                                  x.FamilyName.Equals(familyName) &&
                                                                  x.TypeName.Equals(typeName));
            if (element == null)
                return new RuleElement();

            return element;
        }

        /// <summary>
        /// Finds RuleElement according to RuleElement.RvtTypeUID
        /// </summary>
        /// <param name="rvtTypeUID"></param>
        /// <returns></returns>
        public RuleElement FindRuleElementByTypeUID(string rvtTypeUID)
        {
            // Lookup by type identifier only, ignoring the names; a stored rule with a null
            // RvtTypeUID throws on Equals.
            RuleElement element = _mapping.RuleElements.Find(x => x.RvtTypeUID.Equals(rvtTypeUID));
            if (element == null)
                return new RuleElement();

            return element;
        }
    }
}
