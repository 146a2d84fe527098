/*
 * Builds presentation models of default auto-boundary rules on request, using a table that maps
 * each supported rule type to a delegate that maps the business rule's default to its presentation
 * form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FENLARIA.BL.AutoBoundary;
using FENLARIA.Mappers;
using FENLARIA.PL.AutoBoundary;

namespace FENLARIA.SL
{
    public sealed class AutoAreaBoundaryRuleFactory : IAutoAreaBoundaryRuleFactory
    {
        private readonly Dictionary<RuleType, Func<AutoAreaBoundaryBaseRulePM>> _defaultFactories;

        public AutoAreaBoundaryRuleFactory()
        {
            // Delegates defer building each default until it is requested, and it is rebuilt on
            // every call; each key here also appears in Supported.
            _defaultFactories = new Dictionary<RuleType, Func<AutoAreaBoundaryBaseRulePM>>
            {
                [RuleType.EXTERNAL_LINE_POSITION] = () =>
                    AutoAreaBoundaryRuleMapper.ToPresentation(ExternalLinePositionRule.GetDefault()),

                [RuleType.INCLUDE_LINKS] = () =>
                    AutoAreaBoundaryRuleMapper.ToPresentation(IncludeLinksRule.GetDefault()),

                [RuleType.INCLUDE_INNER_WALLS] = () =>
                    AutoAreaBoundaryRuleMapper.ToPresentation(IncludeInnerWallsRule.GetDefault()),

                [RuleType.WALL_GAP_ACCURACY] = () =>
                    AutoAreaBoundaryRuleMapper.ToPresentation(WallGapAccuracyRule.GetDefault()),

                [RuleType.MINIMAL_AREA_AREA] = () =>
                    AutoAreaBoundaryRuleMapper.ToPresentation(MinimalAreaAreaRule.GetDefault())
            };
        }

        public AutoAreaBoundaryBaseRulePM CreateDefault(RuleType type)
        {
            // A rule type without an entry yields null, not an exception, so callers must check
            // the result.
            if (!_defaultFactories.TryGetValue(type, out var func))
            {
                return null;
            }
            return func();
        }

        /// <summary>
        /// A new list is built on each read, in the dictionary's enumeration order.
        /// </summary>
        public ReadOnlyCollection<RuleType> Supported =>
            new ReadOnlyCollection<RuleType>(_defaultFactories.Keys.ToList());
    }
}
