/*
 * Holds string keys for text lookup and one translation entry point. Each key constant is built
 * with nameof, so its value is exactly its own identifier, and callers pass such keys to
 * TraduccionBL._, which hands them to the shared ResourceEmbeddedSrv instance.
 */
namespace FENLARIA.SL
{
    /// <summary>Keys of the names the data models give by default, translated through the text table.</summary>
    public static class Language
    {
        /// <summary>
        /// Because nameof sets the value to the identifier, renaming a constant also renames the
        /// key the text table must contain.
        /// </summary>
        public const string AUTOMATIC = nameof(AUTOMATIC);
        public const string NONE = nameof(NONE);
        public const string CODE_NEW = nameof(CODE_NEW);
        public const string CODE_OLD = nameof(CODE_OLD);
        public const string NAME = nameof(NAME);
        public const string TYPE_NEW = nameof(TYPE_NEW);
        public const string TYPE_OLD = nameof(TYPE_OLD);
        public const string NUMBER = nameof(NUMBER);
    }

    /// <summary>Translation of a key through the application's text table.</summary>
    public static class TraduccionBL
    {
        /// <summary>
        /// Every call goes to the service's single instance; nothing is cached here, so each call
        /// repeats the lookup.
        /// </summary>
        public static string _(string key) => ResourceEmbeddedSrv.Instance.GetResource(key);
    }

    /// <summary>Keys of the area validation messages.</summary>
    public static class ResourceKeys
    {
        /// <summary>
        /// Same nameof pattern as Language, so DATA_VALIDATION_NEED_TO_DEFINE_AREA has that exact
        /// text as its key.
        /// </summary>
        public const string DATA_VALIDATION_NEED_TO_DEFINE_AREA = nameof(DATA_VALIDATION_NEED_TO_DEFINE_AREA);
        public const string DATA_VALIDATION_ARE_SPLINE_BORDERS = nameof(DATA_VALIDATION_ARE_SPLINE_BORDERS);
        public const string DATA_VALIDATION_ARE_ELLIPSE_BORDERS = nameof(DATA_VALIDATION_ARE_ELLIPSE_BORDERS);
        public const string DATA_VALIDATION_AREA_BOUNDARY_NOT_CLOSED = nameof(DATA_VALIDATION_AREA_BOUNDARY_NOT_CLOSED);
        public const string DATA_VALIDATION_AREA_BOUNDARY_VALIDATION = nameof(DATA_VALIDATION_AREA_BOUNDARY_VALIDATION);
        public const string DATA_VALIDATION_DUPLICATED_AREA_ON_VIEWS = nameof(DATA_VALIDATION_DUPLICATED_AREA_ON_VIEWS);
        public const string DATA_VALIDATION_DUPLICATED_AREA_PLANS = nameof(DATA_VALIDATION_DUPLICATED_AREA_PLANS);
        public const string DATA_VALIDATION_DUPLICATED_AREA_ERROR_MESSAGE = nameof(DATA_VALIDATION_DUPLICATED_AREA_ERROR_MESSAGE);
    }
}
