using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FENLARIA.BL.Models
{
    /// <summary>
    /// Базовая модель плана/листа
    /// </summary>
    public class BaseAreaPlanBM : BaseBM
    {
        /// <summary>
        /// Является ли параметры комната шаблоном
        /// </summary>
        public bool IsTemplate { get; set; }

        /// <summary>
        /// Высота помещения. Высота помещения над уровнем главного уровня проекта.
        /// </summary>
        public double Elevation { get; set; }

        /// <summary>
        /// Идентификатор проекта Revit.
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// Идентификатор уровня Revit.
        /// </summary>
        public string LevelId { get; set; }

        /// <summary>
        /// Имя (номер) этажа.
        /// </summary>
        public string FloorName { get; set; }

        /// <summary>
        /// Идентификатор здания.
        /// </summary>
        public string BuildingId { get; set; }

        /// <summary>
        /// Идентификаторы виртуальных планов, содержащие копии помещений данного плана.
        /// </summary>
        public List<string>? VirtualPlanIds { get; set; }

        /// <summary>
        /// Идентификатор оригинального плана, если план является виртуальным.
        /// </summary>
        public string ParentPlanId { get; set; }

        /// <summary>
        /// Идентификатор листа, к которому привязан план.
        /// </summary>
        public string SheetId { get; set; } = string.Empty;

        /// <summary>
        /// Помещения данного плана.
        /// </summary>
        public List<BaseAreaBM> Areas { get; set; }

        /// <summary>
        /// База данных в виде словаря
        /// </summary>
        public virtual Task<Dictionary<string, string>> GetDataDict(double elevationDelta)
        {
            // The base returns an empty dictionary, so GetDataText yields an empty string unless a
            // subclass overrides this.
            return Task.FromResult(new Dictionary<string, string>());
        }

        /// <summary>
        /// База данных в виде текста (формат: getDataDict())
        /// </summary>
        public async Task<string> GetDataText(double elevationDelta)
        {
            // The elevation delta is passed through unchanged; only the override decides how it is
            // used.
            var dict = await GetDataDict(elevationDelta);
            // Pairs are written as key, VALUE_SEPARATOR, value and joined with
            // PARAMETER_SEPARATOR, in the dictionary's enumeration order. For two entries the
            // result is key1 VALUE_SEPARATOR value1 PARAMETER_SEPARATOR key2 VALUE_SEPARATOR
            // value2.
            return String.Join(SD.PARAMETER_SEPARATOR, dict.Select(kvp => kvp.Key + SD.VALUE_SEPARATOR + kvp.Value));
        }

        /// <summary>
        /// Получение текущего пути блока понимая
        /// общественные или квартиры
        /// </summary>
        public virtual Task<string> GetActualBlockPath()
        {
            // The base has no block path; subclasses supply a real one.
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Получение смещения по X (если плоскость не квадрат)
        /// </summary>
        public virtual double GetSymbolOffsetX() => 0.0;

        /// <summary>
        /// Получение смещения по Y (если плоскость не квадрат)
        /// </summary>
        public virtual double GetSymbolOffsetY() => 0.0;
    }
}
