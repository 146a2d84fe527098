/*
 * Each key's value is its own identifier through nameof, so renaming a constant also changes the
 * tag text it is matched by; the eight keys cover number, new and previous usage type, user area,
 * asset, two heights and apartment number.
 */
namespace FENLARIA.BL.Models
{
    /// <summary>Attribute tags of the municipal area blocks, filled from an area's data.</summary>
    public static class ShareParameterKeys
    {
        public const string NUMBER = nameof(NUMBER);
        public const string USAGE_TYPE_NEW = nameof(USAGE_TYPE_NEW);
        public const string USAGE_TYPE_PREV = nameof(USAGE_TYPE_PREV);
        public const string AREA_BY_USER = nameof(AREA_BY_USER);
        public const string ASSET = nameof(ASSET);
        public const string HEIGHT_1 = nameof(HEIGHT_1);
        public const string HEIGHT_2 = nameof(HEIGHT_2);
        public const string APARTMENT_NUM = nameof(APARTMENT_NUM);
    }
}
