namespace FENLARIA.Mappers
{
    /// <summary>Names of the Revit parameters the mappers read.</summary>
    public static class ParameterNames
    {
        public const string AREA_NAME = "Name";
        public const string ROOM_NUMBER = "Number";
    }

    public static class ParamConstants
    {
        /// <summary>Present on a view placed on a sheet.</summary>
        public const string LOCATION_VP = "Sheet Number";
    }
}
