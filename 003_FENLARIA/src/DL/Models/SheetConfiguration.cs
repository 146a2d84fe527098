/*
 * Limits and offsets for laying out sheets, as doubles whose defaults are 1000, 90, 2 and 2.
 */
namespace FENLARIA.DL.Models
{
    public class SheetConfiguration
    {
        public double MaxSheetLength { get; set; } = 1000;
        public double MaxSheetHeight { get; set; } = 90;
        public double HorizontalOffet { get; set; } = 2;
        public double VerticalOffet { get; set; } = 2;

    }
}
