/*
 * Flattens a list of dynamic items into one row per parameter, with each row carrying its item's
 * identifying fields next to the parameter's own fields. The measured value is the raw value for
 * "Standard" measure types, or the raw value scaled by the conversion factor otherwise. Parameters
 * with a zero value and an empty unit are skipped, and any exception is logged, leaving the rows
 * built so far as the result.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using RENTERIX.Domain;
using RENTERIX.Domain.DES;
using RENTERIX.SL.Interface;
using RENTERIX.ViewModel;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        public List<dynamic> Result1(List<dynamic> list)
        {
            // Iterates a shallow copy of the input list; the items are only read, never changed.
            var list2 = list.ToList();
            var calculatetable = new List<dynamic>();
            try
            {
                // مقدار دهی نتایج
                foreach (var itemToDesign in list2)
                {
                    // Each item must expose an enumerable ParameterSets; if the cast fails, the
                    // exception is caught below and stops the whole build.
                    var parameterSets = (System.Collections.IEnumerable)itemToDesign.ParameterSets;
                    foreach (dynamic item in parameterSets)
                    {
                        // A row is skipped only when both tests hold, so a zero value with a unit,
                        // or with a null unit, still yields a row.
                        if (item.ParameterValue == 0 && item.Unit == "")
                            continue;

                        dynamic calculationParameterToDesign = new ExpandoObject();
                        calculationParameterToDesign.ItemId = itemToDesign.ItemId;
                        calculationParameterToDesign.ItemCode = itemToDesign.ItemCode;
                        calculationParameterToDesign.ItemName = itemToDesign.ItemName;
                        calculationParameterToDesign.Group = itemToDesign.GroupName;
                        calculationParameterToDesign.Category = itemToDesign.Category;
                        calculationParameterToDesign.Description = itemToDesign.Description;
                        calculationParameterToDesign.Level = itemToDesign.Level;
                        calculationParameterToDesign.Name = item.ParameterName;
                        calculationParameterToDesign.ParameterCode = item.ParameterCode;
                        calculationParameterToDesign.ParameterType = item.ParameterType;
                        calculationParameterToDesign.Value = item.ParameterValue;
                        calculationParameterToDesign.Formula = item.Formula;
                        calculationParameterToDesign.ParameterType = item.ParameterType;
                        calculationParameterToDesign.MinValue = item.MinValue;
                        calculationParameterToDesign.MaxValue = item.MaxValue;
                        // The comparison is case-sensitive, so "standard" takes the conversion
                        // branch; a null MeasureType throws and is caught below.
                        if (((string)item.MeasureType).Equals("Standard"))
                        {
                            calculationParameterToDesign.MassureUnit = item.MeasureType;
                            calculationParameterToDesign.Factor = 1;
                            calculationParameterToDesign.MassureValue = item.ParameterValue;
                        }
                        else
                        {
                            calculationParameterToDesign.MassureUnit = item.ConvertUnit;
                            calculationParameterToDesign.Factor = item.ConvertFactor;
                            // For example, ConvertFactor 2.5 and ParameterValue 4 give Factor 2.5
                            // and MassureValue 10.
                            calculationParameterToDesign.MassureValue = item.ConvertFactor * item.ParameterValue;
                        }
                        calculationParameterToDesign.ParameterUnit = item.Unit;
                        calculatetable.Add(calculationParameterToDesign);
                    }
                }
            }
            catch (Exception exception) { LogManager.ERR("محاسبه نتایج در مرحله نتایج ساپلاین (بروز خطا) " + exception.Message, false); }
            // After an exception this holds only the rows added before the failure, so the result
            // may be partial.
            return calculatetable;
        }
    }
}
