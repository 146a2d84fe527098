using System.Collections.ObjectModel;
using FENLARIA.BL.AutoBoundary;
using FENLARIA.PL.AutoBoundary;

namespace FENLARIA.SL;

/// <summary>
/// מפעל לחוקים - קלאסי: CreateDefault(...) + חוקים נתמכים.
/// 
/// </summary>
public interface IAutoAreaBoundaryRuleFactory
{
    /// <summary>מחזיר חוק מאופס מסוג נתון.</summary>
    AutoAreaBoundaryBaseRulePM CreateDefault(RuleType type);

    /// <summary>רשימת סוגי חוקים נתמכים.</summary>
    ReadOnlyCollection<RuleType> Supported { get; }
}
