/*
 * Two text directions; LEFT_TO_RIGHT is 0, the default value.
 */
namespace FENLARIA.PL.Models.Enums;

public enum TextDirectionEnum
{
    LEFT_TO_RIGHT,
    RIGHT_TO_LEFT
}
