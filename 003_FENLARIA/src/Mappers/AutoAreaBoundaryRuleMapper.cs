/*
 * Converts auto-boundary rules between the business layer and the presentation layer in both
 * directions, one concrete rule class at a time. Each direction is a type-pattern switch that
 * copies the shared Type, Name and Priority fields plus the one setting specific to that rule
 * class. The two switches mirror each other, so a new rule class needs a case in both, with
 * matching business and PM types, or the conversion ends in a default branch that throws.
 */
using System;
using FENLARIA.BL.AutoBoundary;
using FENLARIA.PL.AutoBoundary;

namespace FENLARIA.Mappers
{
    public class AutoAreaBoundaryRuleMapper
    {
        public static AutoAreaBoundaryBaseRulePM ToPresentation(AutoAreaBoundaryBaseRule rule)
        {
            // The first case whose type matches the runtime class wins. A null rule matches no
            // type pattern and reaches the default branch, where rule.GetType() throws a
            // NullReferenceException instead of the NotImplementedException.
            switch (rule)
            {
                case ExternalLinePositionRule e:
                    return new ExternalLinePositionRulePM() { Type = e.Type, Name = e.Name, Priority = e.Priority, ExternalLinePosition = e.ExternalLinePosition };
                case IncludeLinksRule e:
                    return new IncludeLinksRulePM() { Type = e.Type, Name = e.Name, Priority = e.Priority, IncludeLinks = e.IncludeLinks };
                case AddAreaTagsRule e:
                    return new AddAreaTagsRulePM() { Type = e.Type, Name = e.Name, Priority = e.Priority, AddAreaTags = e.AddAreaTags };
                case IncludeInnerWallsRule e:
                    return new IncludeInnerWallsRulePM() { Type = e.Type, Name = e.Name, Priority = e.Priority, IncludeInnerWalls = e.IncludeInnerWalls };
                case CreateAreasRule e:
                    return new CreateAreasRulePM() { Type = e.Type, Name = e.Name, Priority = e.Priority, CreateAreas = e.CreateAreas };
                case WallGapAccuracyRule e:
                    return new WallGapAccuracyRulePM() { Type = e.Type, Name = e.Name, Priority = e.Priority, GapAccuracy = e.GapAccuracy };
                case MinimalAreaAreaRule e:
                    return new MinimalAreaAreaRulePM() { Type = e.Type, Name = e.Name, Priority = e.Priority, MinimalArea = e.MinimalArea };
                // Any rule class without a case above ends here, and the message names its runtime
                // type.
                default: throw new NotImplementedException("Не реализован метод ToPM для Rule типа " + rule.GetType().Name);
            }
        }

        public static AutoAreaBoundaryBaseRule ToBusiness(AutoAreaBoundaryBaseRulePM rulePM)
        {
            // Matching works as in ToPresentation: a null rulePM falls through to the default
            // branch and fails on GetType().
            switch (rulePM)
            {
                case ExternalLinePositionRulePM e:
                    return new ExternalLinePositionRule() { Type = e.Type, Name = e.Name, Priority = e.Priority, ExternalLinePosition = e.ExternalLinePosition };
                case IncludeLinksRulePM e:
                    return new IncludeLinksRule() { Type = e.Type, Name = e.Name, Priority = e.Priority, IncludeLinks = e.IncludeLinks };
                case AddAreaTagsRulePM e:
                    return new AddAreaTagsRule() { Type = e.Type, Name = e.Name, Priority = e.Priority, AddAreaTags = e.AddAreaTags };
                case IncludeInnerWallsRulePM e:
                    return new IncludeInnerWallsRule() { Type = e.Type, Name = e.Name, Priority = e.Priority, IncludeInnerWalls = e.IncludeInnerWalls };
                case CreateAreasRulePM e:
                    return new CreateAreasRule() { Type = e.Type, Name = e.Name, Priority = e.Priority, CreateAreas = e.CreateAreas };
                case WallGapAccuracyRulePM e:
                    return new WallGapAccuracyRule() { Type = e.Type, Name = e.Name, Priority = e.Priority, GapAccuracy = e.GapAccuracy };
                case MinimalAreaAreaRulePM e:
                    return new MinimalAreaAreaRule() { Type = e.Type, Name = e.Name, Priority = e.Priority, MinimalArea = e.MinimalArea };
                // Reached by any PM class that has no case above; the message carries its runtime
                // type name.
                default: throw new NotImplementedException("Не реализован метод ToBusiness для taskType " + rulePM.GetType().Name);

            }
        }
    }
}
