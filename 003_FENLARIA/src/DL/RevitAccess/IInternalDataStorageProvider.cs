/*
 * Loads and saves a string for one element under a schema GUID and name. Save takes data before
 * elementId, the reverse of Load's order.
 */
using System.Threading.Tasks;

namespace FENLARIA.DL.RevitAccess
{
    public interface IInternalDataStorageProvider
    {
        string Load(System.Guid schemaGuid, string schemaName, string elementId);

        Task Save(System.Guid schemaGuid, string schemaName, string data, string elementId, string transactionName = null);
    }
}
