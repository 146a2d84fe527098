/*
 * Three rule priority levels from LOW to HIGH, each with display text from its Description.
 */
using System.ComponentModel;

namespace FENLARIA.BL.AutoBoundary
{
    public enum RulePriority
    {
        [Description("Low")]
        LOW,
        [Description("Medium")]
        MEDIUM,
        [Description("High")]
        HIGH
    }
}
