/*
 * Holds a parameter name together with its unit type as plain strings.
 */
namespace RENTERIX.SL
{
    public class Param
    {
        public string Name { get; set; }
        public string UnitType { get; set; }

        public Param(string name, string unitType)
        {
            Name = name;
            UnitType = unitType;
        }
    }
}
