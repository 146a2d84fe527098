using FENLARIA.SL;

namespace FENLARIA.DL.Helpers
{
    /// <summary>
    /// Two checks with different length limits. IsValidName refuses names over 128 characters,
    /// while IsValidRevitName refuses names over 255 and also returns a localized message.
    /// </summary>
    public class RevitNamingValidator : IRevitNamingValidator
    {
        /// <summary>
        /// The interpolated verbatim string turns {{ and }} into single braces, so the refused set
        /// is backslash, colon, braces, square brackets, pipe, semicolon, angle brackets, question
        /// mark, backtick and tilde.
        /// </summary>
        private static readonly char[] InvalidChars = $@"\:{{}}[]|;<>?`~".ToCharArray();

        /// <summary>
        /// Metodo per verificare che il nome sia valido per Revit. 
        /// Non possono essere usati i caratteri riportati in InvalidChars.
        /// Vi sono casi di errore di runtime per via di caratteri utilizzati come il carattere newline.
        /// </summary>
        /// <param name="checkingString"></param>
        public bool IsValidName(string checkingString)
        {
            // Null, empty and whitespace-only names are refused before the length and character
            // checks.
            if (string.IsNullOrWhiteSpace(checkingString))
                return false;

            if (checkingString.Length > 128)
                return false;

            if (checkingString.IndexOfAny(InvalidChars) >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Reports the first refused character in string order, or '\0' when there is none. The
        /// foreach needs a non-null string, which IsValidRevitName ensures by checking first.
        /// </summary>
        public bool TryGetInvalidCharacter(string checkingString, out char invalidChar)
        {
            foreach (char c in checkingString)
            {
                if (Array.IndexOf(InvalidChars, c) >= 0)
                {
                    invalidChar = c;
                    return true;
                }
            }

            invalidChar = '\0';
            return false;
        }

        /// <summary>
        /// Verifica l'input di un utente per evitare caratteri non validi in Revit 
        /// e restituisce un messaggio chiaro se la stringa non rispetta le regole.
        /// </summary>
        /// <param name="checkingString"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool IsValidRevitName(string checkingString, out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(checkingString))
            {
                errorMessage = ResourceEmbeddedSrv.Instance.GetResource("MSG_NamingNotEmpty");
                return false;
            }

            if (checkingString.Length > 255)
            {
                errorMessage = ResourceEmbeddedSrv.Instance.GetResource("MSG_NamingTooLong");
                return false;
            }

            // The message ends with the offending character in quotes. For example, "a|b" gives
            // the invalid-char text followed by '|'.
            if (TryGetInvalidCharacter(checkingString, out char invalidChar))
            {
                errorMessage = $"{ResourceEmbeddedSrv.Instance.GetResource("MSG_InvalidChar")} '{invalidChar}'";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }
    }
}
