using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace TCADCATCOM.DL.Models.CalcSettings
{
    /// <summary>The catalog mapping of a project: which catalog elements each Revit type/instance carries.</summary>
    public class MappingRules
    {
        public string LanguageType { get; set; } = string.Empty;
        public List<RuleElement> RuleElements { get; set; } = new List<RuleElement>();

        /// <summary>Adds a type rule once per Revit type (instances of one type share it).</summary>
        public bool TryAddRuleElementType(RuleElement ruleElement)
        {
            if (RuleElements.Any(x => x.IsElementType && x.RvtTypeUID == ruleElement.RvtTypeUID)) return false;
            RuleElements.Add(ruleElement);
            return true;
        }
    }

    public class RuleElement
    {
        public string CategoryName { get; set; } = string.Empty;
        public string FamilyName { get; set; } = string.Empty;
        public string TypeName { get; set; } = string.Empty;
        public string RvtTypeUID { get; set; } = string.Empty;
        public bool IsElementType { get; set; }
        public List<CatalogElement> CatalogElements { get; set; } = new List<CatalogElement>();

        public RuleElement()
        {
        }

        public RuleElement(string categoryName, string familyName, string typeName, string rvtTypeUID)
        {
            CategoryName = categoryName;
            FamilyName = familyName;
            TypeName = typeName;
            RvtTypeUID = rvtTypeUID;
        }
    }

    /// <summary>
    /// A catalog position attached to a Revit element, with the formula that computes its
    /// quantity from the element's parameters (stored in the element's extensible storage as JSON).
    /// </summary>
    public class CatalogElement
    {
        public string CatalogUid { get; set; } = string.Empty;
        public string CatalogElementId { get; set; } = string.Empty;
        public string Formula { get; set; } = string.Empty;
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        public CatalogElement()
        {
        }

        public CatalogElement(string catalogUid, string catalogElementId, string formula)
        {
            CatalogUid = catalogUid;
            CatalogElementId = catalogElementId;
            Formula = formula;
        }

        /// <summary>The catalog elements stored in one element's data; empty when there is none.</summary>
        public static List<CatalogElement> GetCatElmntColl(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new List<CatalogElement>();
            return JsonConvert.DeserializeObject<List<CatalogElement>>(json) ?? new List<CatalogElement>();
        }

        public static CatalogElement GetCatElmntById(string json, string catalogUid, string catElmntId)
        {
            return GetCatElmntColl(json).Find(x => x.CatalogUid == catalogUid && x.CatalogElementId == catElmntId);
        }

        /// <summary>The formula split into its steps (operators, numbers, [parameters]).</summary>
        public List<string> GetCalculationElementColl()
        {
            return Utils.CatalogHelper.SplitFormulaToActions(Formula, null);
        }
    }

    /// <summary>A Revit parameter a formula reads (built-in parameters by their enum name).</summary>
    public class Parameter
    {
        public string Name { get; set; } = string.Empty;
        public bool IsBuiltIn { get; set; }
        public string Value { get; set; } = string.Empty;

        public Parameter()
        {
        }

        public Parameter(string name, bool isBuiltIn, string value)
        {
            Name = name;
            IsBuiltIn = isBuiltIn;
            Value = value;
        }
    }
}
