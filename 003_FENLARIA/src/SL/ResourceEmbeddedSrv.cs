/*
 * Loads a flat key-to-text translation table from an embedded JSON resource once, when the shared
 * instance is first used. Later lookups read only that dictionary. Style resources come from a
 * XAML file in the application package and are cached on the first request.
 */
using Newtonsoft.Json;
using System.IO;
using System.Windows;
namespace FENLARIA.SL
{
    public class ResourceEmbeddedSrv : IResourceService
    {
        private readonly Dictionary<string, string> _translations;
        private ResourceDictionary _styleResources;
        private static readonly object Lock = new();
        private static ResourceEmbeddedSrv? _instance = null;
        public static ResourceEmbeddedSrv Instance
        {
            get
            {
                lock (Lock)
                {
                    // If the constructor throws, _instance stays null, so the next access tries
                    // again.
                    _instance ??= new ResourceEmbeddedSrv();
                }
                return _instance;
            }
        }
        private readonly string _relativePath = "lang/res-tr.json";
        private readonly string _styleResourceName = "StyleResources.xaml";
        private ResourceEmbeddedSrv()
        {
            // The manifest name must match "lang/res-tr.json" exactly. If it is missing, the
            // constructor throws FileNotFoundException.
            using var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(_relativePath);
            if (stream == null)
            {
                throw new FileNotFoundException("[file.not.found]", _relativePath);
            }
            using var reader = new StreamReader(stream);
            var json = reader.ReadToEnd();
            // The JSON must be one object whose values are all strings. A literal null
            // deserializes to null and leaves an empty table.
            _translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new();
        }
        public string GetResource(string key)
        {
            // A missing key comes back in brackets, so "import.error" with no entry shows as
            // "[import.error]" rather than throwing.
            return _translations.TryGetValue(key, out string? value) ? value : $"[{key}]";
        }
        /// <summary>Display name of a model property, looked up like any other text.</summary>
        public string GetPropertyValue(string propertyName) => GetResource(propertyName);

        /// <summary>Keys of texts and settings the municipal data service reads from the table.</summary>
        public static class ResourceCode
        {
            /// <summary>
            /// Each constant equals its own name, so NO_DATA_MUNI is the string "NO_DATA_MUNI" and
            /// must appear under that exact key in the JSON.
            /// </summary>
            public const string NO_DATA_MUNI = nameof(NO_DATA_MUNI);
            public const string MUNI_DATA_EXCEPTION = nameof(MUNI_DATA_EXCEPTION);
            public const string METADATA_DATETIMEFORMAT = nameof(METADATA_DATETIMEFORMAT);
            public const string MUNI_ARCH_FILE = nameof(MUNI_ARCH_FILE);
        }
        public object? GetStyleResource(string key)
        {
            // The WPF styles load on first use, so the texts serve code that runs without WPF.
            _styleResources ??= new ResourceDictionary()
            {
                Source = new System.Uri("pack://application:,,,/FENLARIA;component/" + _styleResourceName),
            };
            return _styleResources == null ? null : _styleResources[key];
        }
    }
}
