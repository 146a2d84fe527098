/*
 * Picks the item template for each node of the project tree from the runtime type of its bound
 * object, with templates supplied through the properties below. Checks run in a fixed order and
 * the first match wins, so a type matching two checks gets the earlier template. Anything that is
 * null or not a BasePM, or matches no check, falls back to BaseTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.Models;

namespace FENLARIA.PL.DataTemplateSelectors
{
    public class AreaItemsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BaseTemplate { get; set; }
        public DataTemplate AreaSchemaTemplate { get; set; }
        public DataTemplate BuildingTemplate { get; set; }


        public DataTemplate AreaPlanTemplate { get; set; }
        public DataTemplate CommonAreaPlanTemplate { get; set; }
        public DataTemplate JerusalemAreaPlanTemplate { get; set; }
        public DataTemplate TelAvivAreaPlanTemplate { get; set; }


        public DataTemplate AreaTemplate { get; set; }
        public DataTemplate CommonAreaTemplate { get; set; }
        public DataTemplate JerusalemAreaTemplate { get; set; }
        public DataTemplate TelAvivAreaTemplate { get; set; }


        public DataTemplate SheetCollectionTemplate { get; set; }
        public DataTemplate SheetTemplate { get; set; }
        public DataTemplate ViewportTemplate { get; set; }





        /// <summary>
        /// Tests with `is`, so subclasses match too. A type deriving from one checked earlier never
        /// reaches the later checks.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            BasePM element = item as BasePM;
            if (element == null)
                return BaseTemplate;

            // Для корневого элемента
            if (element is ProjectPM)
                return AreaSchemaTemplate;

            // Для этажа
            if (element is BuildingPM)
                return BuildingTemplate;

            // Every object of type BaseAreaPlanPM or a subclass of it gets AreaPlanTemplate.
            if (element is BaseAreaPlanPM)
                return AreaPlanTemplate;

            // Для любой области: коммерческой, иерусалимской и тель-авивской
            if (element is BaseAreaPM)
                return AreaTemplate;

            // Для коллекции листов
            if (element is SheetCollectionPM)
                return SheetCollectionTemplate;

            // Для конкретного листа
            if (element is SheetPM)
                return SheetTemplate;

            // Для вида на листе
            if (element is ViewportPM)
                return ViewportTemplate;

            // Возвращаем базовый шаблон, если не выбран подходящий
            return BaseTemplate;
        }
    }
}
