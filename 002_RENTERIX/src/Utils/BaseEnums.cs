/*
 * Declares two enums. In CalcType1, Note and Empty sit below zero, and only Area carries a
 * Description attribute.
 */
using System.ComponentModel;

namespace RENTERIX.Utils
{
  public enum Gender
  {
    Default,
    Female,
    Male,
  }

  public enum CalcType1
  {
    Note = -2, // 0xFFFFFFFE
    Empty = -1, // 0xFFFFFFFF
    [Description("SQUARE_METERS")] Area = 0,
    Weight = 1,
    Quantity = 2,
    None = 3,
    Length = 4,
    Width = 5,
  }
}
