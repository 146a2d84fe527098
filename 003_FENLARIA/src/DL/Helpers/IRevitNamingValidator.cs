/*
 * Three checks on a candidate Revit name: whether it is valid, which character is invalid, or an
 * error message.
 */
namespace FENLARIA.DL.Helpers
{
    public interface IRevitNamingValidator
    {
        bool IsValidName(string checkingString);
        bool TryGetInvalidCharacter(string checkingString, out char invalidChar);
        bool IsValidRevitName(string checkingString, out string errorMessage);
    }
}
