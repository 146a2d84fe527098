/*
 * Turns a stored string into a typed model of BaseDataDM or a type derived from it.
 */
using FENLARIA.DL.Models;

namespace FENLARIA.DL.RevitAccess
{
    public interface IDataStorageConverter
    {
        T Convert<T>(string data) where T : BaseDataDM;
    }
}
