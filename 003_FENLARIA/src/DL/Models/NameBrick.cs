/*
 * Describes one part of an area name: the constructor stores the AREA_NAME_STRUCTURE value and
 * picks its Title. The index and both flags are left for callers to set.
 */
using FENLARIA.PL.Models;
using FENLARIA.SL;

namespace FENLARIA.DL.Models
{
    public class NameBrick
    {
        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned, just as both flags stay false.
        /// </summary>
        public int StaticIndex { get; set; }
        public bool IsVisible { get; set; }
        public bool IsAdditionalOption { get; set; }
        public string Title { get; set; }
        public AREA_NAME_STRUCTURE Example { get; set; }

        public NameBrick(AREA_NAME_STRUCTURE Example)
        {

            this.Example = Example;
            // Each of the six listed values maps to the Language key of the same name; for
            // example, NUMBER gives TraduccionBL._(Language.NUMBER). Any other value leaves Title
            // null.
            switch (Example)
            {

                case AREA_NAME_STRUCTURE.CODE_NEW:
                    Title = TraduccionBL._(Language.CODE_NEW);
                    break;
                case AREA_NAME_STRUCTURE.CODE_OLD:
                    Title = TraduccionBL._(Language.CODE_OLD);
                    break;
                case AREA_NAME_STRUCTURE.NAME:
                    Title = TraduccionBL._(Language.NAME);
                    break;
                case AREA_NAME_STRUCTURE.TYPE_NEW:
                    Title = TraduccionBL._(Language.TYPE_NEW);
                    break;
                case AREA_NAME_STRUCTURE.TYPE_OLD:
                    Title = TraduccionBL._(Language.TYPE_OLD);
                    break;
                case AREA_NAME_STRUCTURE.NUMBER:
                    Title = TraduccionBL._(Language.NUMBER);
                    break;
                default:
                    break;
            }
        }

    }
}
