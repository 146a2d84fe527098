/*
 * Picks the table-row template for an area from its concrete type: common, Jerusalem or Tel Aviv.
 * A null item, a non-BasePM item or any other BasePM gets BaseTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.Models;

namespace FENLARIA.PL.DataTemplateSelectors
{
    public class AreaTableTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BaseTemplate { get; set; }
        public DataTemplate CommonAreaTemplate { get; set; }
        public DataTemplate JerusalemAreaTemplate { get; set; }
        public DataTemplate TelAvivAreaTemplate { get; set; }


        /// <summary>
        /// The checks run in order and the first match returns. Because `is` also matches
        /// subclasses, a type deriving from two of these classes gets the earlier template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            BasePM element = item as BasePM;
            if (element == null)
                return BaseTemplate;

            // Для коммерческой областиы
            if (element is CommonAreaPM)
                return CommonAreaTemplate;

            // Для иерусалимской области
            if (element is JerusalemAreaPM)
                return JerusalemAreaTemplate;

            // Для тель-авивской области
            if (element is TelAvivAreaPM)
                return TelAvivAreaTemplate;


            // Возвращаем базовый шаблон, если не выбран подходящий
            return BaseTemplate;
        }
    }
}
