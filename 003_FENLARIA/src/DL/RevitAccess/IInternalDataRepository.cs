/*
 * Reads and writes data per element, keyed by a schema GUID and name, either as raw strings or as
 * typed objects. Reads are limited to BaseDataDM types. Saves are asynchronous and take an
 * optional transaction name.
 */
using System.Threading.Tasks;

using FENLARIA.DL.Models;

namespace FENLARIA.DL.RevitAccess
{
    public interface IInternalDataRepository
    {
        T GetData<T>(System.Guid schemaGuid, string schemaName, string elementId) where T : BaseDataDM;

        string GetString(System.Guid schemaGuid, string schemaName, string elementId);

        Task SaveData<T>(System.Guid schemaGuid, string schemaName, string elementId, T obj, string transactionName = null);

        Task SaveString(System.Guid schemaGuid, string schemaName, string elementId, string data, string transactionName = null);
    }
}
