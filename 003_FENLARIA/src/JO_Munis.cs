namespace FENLARIA
{
    /// <summary>
    /// File names of the municipal DXF blocks, downloaded next to the municipal data and inserted
    /// by the DXF export.
    /// </summary>
    public static class JO_Munis
    {
        public const string COMMON_AREA_BLOCK_NAME = "common_area.dxf";
        public const string COMMON_PROJECT_BLOCK_NAME = "common_project.dxf";
        public const string COMMON_FLOOR_BLOCK_NAME = "common_floor.dxf";
        public const string JERUSALEM_AREA_BLOCK_NAME = "jerusalem_area.dxf";
        public const string JERUSALEM_PROJECT_BLOCK_NAME = "jerusalem_project.dxf";
        public const string JERUSALEM_FLOOR_BLOCK_NAME = "jerusalem_floor.dxf";
        public const string TELAVIV_AREA_BLOCK_NAME = "telaviv_area.dxf";
        public const string TELAVIV_FLOOR_BLOCK_NAME = "telaviv_floor.dxf";
        public const string TABABULI_FLOOR_BLOCK_NAME = "tababuli_floor.dxf";
    }
}
