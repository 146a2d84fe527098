using System;

namespace FENLARIA.Exceptions
{
    /// <summary>
    /// Carries only a message; unlike AAreaException it has no Data list.
    /// </summary>
    public class MuniDataException : Exception
    {
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="message">Сообщение об ошибке</param>
        public MuniDataException(string message) : base(message)
        {
        }
    }
}
