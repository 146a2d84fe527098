/*
 * Copies dictionary values onto the attributes of a DXF block insert by matching each key to an
 * attribute tag, and skips keys that have no matching tag.
 */
using System.Collections.Generic;
using System.Linq;
using WDxf.Entities;

namespace FENLARIA.SL.ExportDXF {

    public static class DXFBlockUtils {
        public static void SetAttributesFromDict(this Insert insert, Dictionary<string, string> data) {
            foreach (var key in data.Keys) {
                var attribute = insert.Attributes.FirstOrDefault(x => x.Tag == key);
                if (attribute != null) {
                    attribute.Value = data[key];
                }
            }
        }
    }
}
