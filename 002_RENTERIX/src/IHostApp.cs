using System;

namespace RENTERIX
{
    /// <summary>
    /// The add-in as its parts see it: the services of its container and the folder it runs from.
    /// </summary>
    public interface IHostApp
    {
        T GetService<T>();

        object GetService(Type serviceType);

        string GetCurrentDir();
    }
}
