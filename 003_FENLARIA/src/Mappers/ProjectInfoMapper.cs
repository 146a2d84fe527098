/*
 * Builds the project info models. From Revit it reads the UniqueId and name, and from the owning
 * document the cloud flag and file path. From the presentation model it takes only Id, Name and
 * ActiveAreaSchemaId.
 */
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.Mappers
{
    public static class ProjectInfoMapper
    {
        public static ProjectInfoBM ToBuisiness(this ProjectInfo obj)
        {
            // ActiveAreaSchemaId is not filled from Revit here.
            return new ProjectInfoBM()
            {
                Id = obj.UniqueId,
                Name = obj.Name,
                IsCloud = obj.Document.IsModelInCloud,
                FilePath = obj.Document.PathName,
            };
        }
        public static ProjectInfoBM ToBuisiness(this ProjectInfoPM obj)
        {
            // IsCloud and FilePath are not carried back from the presentation model, so a round
            // trip through this overload loses them.
            return new ProjectInfoBM()
            {
                Id = obj.Id,
                Name = obj.Name,
                ActiveAreaSchemaId = obj.ActiveAreaSchemaId
            };
        }     
        /// <summary>
        /// Метод расширения для преобразования объекта бизнес-модели ProjectInfoBM в объект на слое представления ProjectInfoPM
        /// </summary>
        public static ProjectInfoPM ToPresentation(this ProjectInfoBM obj)
        {
            return new ProjectInfoPM()
            {
                Id = obj.Id,
                Name = obj.Name,
                ActiveAreaSchemaId = obj.ActiveAreaSchemaId,
                IsCloud = obj.IsCloud,
                FilePath = obj.FilePath
            };
        }

    }

}
