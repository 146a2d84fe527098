using System;

namespace RENTERIX.SL
{
    /// <summary>
    /// Implements Singleton Pattern.
    /// Limitation !!! Class will be immutable when you use SingletonBase
    /// </summary>
    /// <typeparam name="T">Class type</typeparam>
    public class SingletonBase<T> where T : class
    {
        #region Fields

        /// <summary>
        /// Lazy creation is thread-safe by default, and passing true to CreateInstance lets T keep
        /// a non-public constructor.
        /// </summary>
        private static readonly Lazy<T> instance =
            new Lazy<T>(() => Activator.CreateInstance(typeof(T), true) as T);

        #endregion Fields

        #region Properties

        public static T Instance => instance.Value;
        #endregion Properties
    }
}
