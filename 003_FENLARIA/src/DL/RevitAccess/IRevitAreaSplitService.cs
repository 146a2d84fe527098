using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using FENLARIA.DL.RevitAccess.Helpers;

namespace FENLARIA.DL.RevitAccess
{
    /// <summary>
    /// Servicio de operaciones geométricas de División de Área.
    /// </summary>
    public interface IRevitAreaSplitService
    {
        /// <summary>
        /// Calcula el preview de la partición a partir de las Areas indicadas
        /// y la dirección y el ángulo indicados.
        /// </summary>
        Task<AeaIslandSplitParameters> ComputePreviewAsync(
            IReadOnlyList<Area> areas,
            SplitDirection direction,
            double angleRad);

        /// <summary>
        /// Ejecuta la partición a partir de los parámetros ajustados por el usuario.
        /// </summary>
        Task SplitAsync(AeaIslandSplitParameters p);
    }
}
