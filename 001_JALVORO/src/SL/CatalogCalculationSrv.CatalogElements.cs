/*
 * Reads catalog calculation results, picks Revit parameters, checks extensible-storage links to
 * catalog elements and converts parameter values. The two list methods walk each input object's
 * CatalogElms collection and collect its ElementsNames values through dynamic binding.
 * GetPossibleParams resolves an instance and its type element by unique id and hands them to
 * CatalogHelper, optionally filtered by catalog calculation units. IsRvtElmntContainCatElmnt reads
 * the string stored for a catalog on the instance or its type. ConvertParamValue returns 0 for
 * non-double parameters, unknown units or formula errors instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using static RENTERIX.HostApp;
using RENTERIX.RVT;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        /// <summary> Сформировать список не установленых id </summary>
        /// <param name="list">Список объектов, проверить принадлежность к каталогу</param>
        /// <returns>Список несоответствий</returns>
        public List<string> GetNotDeclaredCatIds(List<object> list)
        {
            // Members are bound at runtime, so each item must expose CatalogElms, and each entry
            // ElementsNames and CatalogElmCode; a missing member throws a runtime binder
            // exception.
            var input = list.ToList();
            var createDecCmd = new List<string>();
            foreach (dynamic one in input)
            {
                dynamic innerList = one.CatalogElms;

                foreach (dynamic innerOne in innerList)
                {
                    // An entry counts as undeclared when the catalog gave it no code; each name is
                    // added once, in first-seen order.
                    if (innerOne.CatalogElmCode == "" && !createDecCmd.Contains(innerOne.ElementsNames))
                    {
                        createDecCmd.Add(innerOne.ElementsNames);
                    }
                }
            }

            return createDecCmd;
        }

        /// <summary> Получить данные расчета выбранного элемента </summary>
        /// <param name="list">Данные</param>
        /// <returns>Список элементов</returns>
        public List<string> GetCatElmsFromSelectedRvtObject(List<object> list)
        {
            var input = list.ToList();
            var createDecCmd = new List<string>();
            foreach (dynamic one in input)
            {
                dynamic innerList = one.CatalogElms;

                foreach (dynamic innerOne in innerList)
                {
                    // Unlike GetNotDeclaredCatIds, every name is added, with duplicates and with
                    // entries that do have a catalog code.
                    createDecCmd.Add(innerOne.ElementsNames);
                }
            }

            return createDecCmd;
        }

        //получить список подходящих параметров
        public List<Parameter> GetPossibleParams(Document doc, string rvtInstElmntUId, string rvtTypeElmntUId, bool onlyPossibles = false, UnitsCatalogM _unitsCatalog = null)
        {
            var result = new List<Parameter>();
            try
            {
                var instanceElement = doc.GetElement(rvtInstElmntUId);
                var typeElement = doc.GetElement(rvtTypeElmntUId);

                // This branch reads _unitsCatalog, so it must be supplied; a null catalog throws
                // inside the try and the method returns an empty list.
                if (onlyPossibles)
                {
                    result = CatalogHelper.GetPossibleParams(_unitsCatalog.Calculation_units.ToList(), typeElement, instanceElement);
                }
                else
                {
                    result = CatalogHelper.GetPossibleParams(typeElement, instanceElement);
                }
            }
            catch (Exception e)
            {
                // Lookup or filtering failures are only logged as warnings, and the caller gets
                // the empty list created at the start.
                IHstApp.GetService<ILogSrv>().WRN("TryCatch:" + e.Message);
            }

            return result;

        }

        /// <summary> Если элемент содержит ссылку на элемент каталога </summary>
        /// <param name="doc">Документ</param>
        /// <param name="rvtCmdType">Экземпляр/типоразмер</param>
        /// <param name="rvtElmntUId">Id элемента</param>
        /// <param name="catElmntId">Ссылка из каталога</param>
        /// <param name="catUid">Id каталога</param>
        public bool IsRvtElmntContainCatElmnt(Document doc, RvtCmdType rvtCmdType, string rvtElmntUId, string catElmntId, string catUid)
        {
            // The store is built for one catalog uid, and its string is read from the instance or
            // from the type element.
            var extData = new RvtExtDataStore(catUid);

            if (rvtCmdType == RvtCmdType.Instance)
            {
                var intetanceElement = doc.GetElement(rvtElmntUId);

                var storedStr = extData.GetData(doc, intetanceElement, true);
                // The check is a substring test, so a catElmntId of "12" is also found in a stored
                // "112".
                if (storedStr.Contains(catElmntId))
                {
                    return true;
                }
            }
            else if (RvtCmdType.Type == rvtCmdType)
            {
                var intetanceElement = doc.GetElement(rvtElmntUId);
                // In Type mode rvtElmntUId still names an instance, and its type element is the
                // one checked.
                var typeElement = doc.GetElement(intetanceElement.GetTypeId());

                var storedStr = extData.GetData(doc, typeElement, true);
                if (storedStr.Contains(catElmntId))
                {
                    return true;
                }
            }

            // Any other RvtCmdType value, or a stored string without the id, gives false.
            return false;

        }

        //сконвертировать параметр согласно шаблону / корректировки
        public double ConvertParamValue(string rvt_mapping, string correctionFormula, Parameter parameter)
        {
            // Area and volume use the parameter's own unit type, and the correction formula is not
            // applied to them.
            if (rvt_mapping.Equals("AREA", StringComparison.OrdinalIgnoreCase)
                || rvt_mapping.Equals("VOLUME", StringComparison.OrdinalIgnoreCase))
            {
                if (parameter.StorageType == StorageType.Double)
                {
                    return UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), parameter.GetUnitTypeId());
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // Otherwise rvt_mapping must equal the TypeId of a Revit unit, and an unmatched
                // mapping gives 0.
                var unitTypeId = UnitUtils.GetAllUnits().ToList().Find((inItem) => inItem.TypeId == rvt_mapping);
                if (unitTypeId == null) return 0;


                if (parameter.StorageType == StorageType.Double)
                {
                    double outputValue = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), unitTypeId);
                    try
                    {
                        if (!string.IsNullOrEmpty(correctionFormula))
                        {
                            // The formula is appended after the converted value and evaluated as
                            // one expression, e.g. 2.5 with "* 2" evaluates "2.5 * 2" and returns
                            // 5.
                            outputValue = RvtMapHelper.CalculateMathExpression(outputValue.ToString() + " " + correctionFormula);
                            return outputValue;
                        }
                        else
                        {
                            return outputValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An evaluation error is logged with the value and formula, and 0 is
                        // returned instead of the error propagating.
                        HostApp.IHstApp.GetService<ILogSrv>().ERR($"Ошибка в преобразовании параметра: {outputValue} {correctionFormula} Message:{ex.Message}", false);
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

    }
}
