/*
 * Holds a parameter's name and unit type as plain strings set through the constructor.
 */
namespace RENTERIX.SL
{
    public class Param
    {
        #region -- PROPERTIES ---

        public string Name { get; set; }
        public string UnitType { get; set; }
        #endregion

        #region -- CTOR ---
        public Param(string name, string unitType)
        {
            Name = name;
            UnitType = unitType;
        }
        #endregion

    }
}
