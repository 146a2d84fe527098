/*
 * Gives Muni data for a MUNI_TYPE in two ways: GetActualMuniData asynchronously and
 * GetLocalMuniData synchronously. It also resolves a block file path and looks up a code by name.
 */
using System.Threading.Tasks;

using FENLARIA.DL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.DL.LocalStorageServices
{
    public interface IMuniDataService
    {

        Task<MuniDataDM> GetActualMuniData(MUNI_TYPE muniType);
        MuniDataDM GetLocalMuniData(MUNI_TYPE muniType);
        Task<string> GetActualMuniBlockPath (string fileName);

        MuniCodeDM GetMuniCodeByName(string name, MUNI_TYPE muniType);
    }
}
