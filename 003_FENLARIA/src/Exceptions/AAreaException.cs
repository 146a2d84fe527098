using System;
using System.Collections.Generic;

namespace FENLARIA.Exceptions
{
    /// <summary>
    /// Исключения от плагина
    /// </summary>
    public class AAreaException : Exception
    {
        /// <summary>
        /// Data hides Exception.Data with "new". Code holding the object as Exception sees the base
        /// dictionary, not this list.
        /// </summary>
        private List<object> _data;
         
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="message">Сообщение об ошибке</param>
        /// <param name="data">Данные, которые возвращаются при возникновении исключения</param>
        public AAreaException(string message, List<object> data = null) : base(message)
        {
            // The list is stored as passed in, not copied, and may be null.
            _data = data;
        }
        /// <summary>
        /// Данные, которые возвращаются при возникновении исключения
        /// </summary>
        public new List<object> Data { get => _data; private set => _data = value; }
    }
}
