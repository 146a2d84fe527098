/*
 * Holds a set of rule objects that each carry one setting together with a rule type, a display
 * name and a priority. The abstract base supplies the shared fields, and each subclass adds a
 * single value: an enum, a flag or a number. Each subclass also has a static GetDefault factory
 * that builds a fully populated instance. Nothing here applies the rules; the objects only carry
 * values for code that reads them.
 */
using FENLARIA.Utils;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// Priority starts at HIGH for any subclass built without setting it. Type and Name have no
    /// initializers, so Type holds the enum's default value and Name is null until assigned.
    /// </summary>
    public abstract class AutoAreaBoundaryBaseRule
    {
        public RuleType Type { get; set; }

        public string Name { get; set; }

        public RulePriority Priority { get; set; } = RulePriority.HIGH;
    }

    public class ExternalLinePositionRule : AutoAreaBoundaryBaseRule
    {
        public LocationLineOption ExternalLinePosition { get; set; }

        /// <summary>
        /// Every GetDefault returns a new instance, so a caller can change it without affecting
        /// later defaults. Name is taken from EnumHelper.GetDescription of the same RuleType value
        /// that is assigned to Type, which keeps the two paired.
        /// </summary>
        public static ExternalLinePositionRule GetDefault() 
        {
            return new ExternalLinePositionRule()
            {
                Type = RuleType.EXTERNAL_LINE_POSITION,
                Name = EnumHelper.GetDescription(RuleType.EXTERNAL_LINE_POSITION),
                Priority = RulePriority.HIGH,
                ExternalLinePosition = LocationLineOption.WALL_CENTER
            };
        }
    }

    public class IncludeLinksRule : AutoAreaBoundaryBaseRule
    {
        public bool IncludeLinks { get; set; }

        public static IncludeLinksRule GetDefault()
        {
            return new IncludeLinksRule()
            {
                Type = RuleType.INCLUDE_LINKS,
                Name = EnumHelper.GetDescription(RuleType.INCLUDE_LINKS),
                Priority = RulePriority.HIGH,
                IncludeLinks = false
            };
        }
    }

    public class AddAreaTagsRule : AutoAreaBoundaryBaseRule
    {
        public bool AddAreaTags { get; set; }

        public static AddAreaTagsRule GetDefault()
        {
            return new AddAreaTagsRule()
            {
                Type = RuleType.ADD_AREA_TAGS,
                Name = EnumHelper.GetDescription(RuleType.ADD_AREA_TAGS),
                Priority = RulePriority.HIGH,
                AddAreaTags = false
            };
        }
    }

    public class CreateAreasRule : AutoAreaBoundaryBaseRule
    {
        public bool CreateAreas { get; set; }

        public static CreateAreasRule GetDefault()
        {
            // CreateAreas and IncludeInnerWalls default to true, while IncludeLinks and
            // AddAreaTags default to false.
            return new CreateAreasRule()
            {
                Type = RuleType.CREATE_AREAS,
                Name = EnumHelper.GetDescription(RuleType.CREATE_AREAS),
                Priority = RulePriority.HIGH,
                CreateAreas = true
            };
        }
    }

    public class WallGapAccuracyRule : AutoAreaBoundaryBaseRule
    {
        public double GapAccuracy { get; set; }

        /// <summary>
        /// GapAccuracy defaults to 50. This class does not check its range, so any double,
        /// including zero or a negative value, is accepted.
        /// </summary>
        public static WallGapAccuracyRule GetDefault()
        {
            return new WallGapAccuracyRule()
            {
                Name = EnumHelper.GetDescription(RuleType.WALL_GAP_ACCURACY),
                Type = RuleType.WALL_GAP_ACCURACY,
                Priority = RulePriority.HIGH,
                GapAccuracy = 50,
            };
        }
    }

    public class IncludeInnerWallsRule : AutoAreaBoundaryBaseRule
    {
        public bool IncludeInnerWalls { get; set; }

        public static IncludeInnerWallsRule GetDefault()
        {
            return new IncludeInnerWallsRule()
            {
                Type = RuleType.INCLUDE_INNER_WALLS,
                Name = EnumHelper.GetDescription(RuleType.INCLUDE_INNER_WALLS),
                Priority = RulePriority.HIGH,
                IncludeInnerWalls = true
            };
        }
    }

    public class MinimalAreaAreaRule : AutoAreaBoundaryBaseRule
    {
        public double MinimalArea { get; set; }

        public static MinimalAreaAreaRule GetDefault()
        {
            // MinimalArea defaults to 0.2 and, like GapAccuracy, is stored without validation.
            return new MinimalAreaAreaRule()
            {
                Type = RuleType.MINIMAL_AREA_AREA,
                Name = EnumHelper.GetDescription(RuleType.MINIMAL_AREA_AREA),
                Priority = RulePriority.HIGH,
                MinimalArea = 0.2
            };
        }
    }
}
