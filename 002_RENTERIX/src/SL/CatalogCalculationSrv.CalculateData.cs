/*
 * Collapses dynamic rows into one summary record per TCP_MARKA value, in first-appearance order.
 * Each summary copies descriptive fields from its group's first row and adds summed V, summed
 * WEIGHT, row count and collected IDs. Errors in the loop are logged and the records built so far
 * returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.Metrics;
using System.Dynamic;
using System.Linq;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        public List<object> CalculateData(List<object> list)
        {
            List<object> groupedData = list.ToList();

            // Runs outside the try, so a row lacking TCP_MARKA throws to the caller unlogged.
            List<IGrouping<object, object>> groupingData = groupedData
                .GroupBy(x =>
                {
                    return ((dynamic)x).TCP_MARKA;
                })
                .ToList();

            List<object> output = new List<object>();


            try
            {
                foreach (var kvp in groupingData)
                {

                    dynamic outputRecord = new ExpandoObject();
                    outputRecord.TCP_MARKA = kvp.Key;


                    dynamic record;

                    // Groups are never empty; later rows' values for these fields are ignored.
                    record = kvp.First();
                    outputRecord.N_BOITE = record.N_BOITE;
                    outputRecord.REF = record.REF;
                    outputRecord.FLCN = record.FLCN;
                    outputRecord.TCP_CATEGORY = record.TCP_CATEGORY;
                    outputRecord.TCP_NIVEAU0 = record.TCP_NIVEAU0;


                    int count = 0;
                    double volume = 0;
                    double weight = 0;
                    List<long> ids = new List<long>();

                    foreach (dynamic row in kvp)
                    {
                        count++;
                        volume += (double)row.V;
                        weight += (double)row.WEIGHT;
                        ids.Add((long)row.ID);
                    }


                    outputRecord.TOTAL_WEIGHT = weight;
                    outputRecord.ELEM_IDS = ids;
                    // WEIGHT receives the row count, e.g. three rows give 3; summed weights go to
                    // TOTAL_WEIGHT.
                    outputRecord.WEIGHT = count;
                    outputRecord.V = volume;


                    output.Add(outputRecord);

                }
            }
            catch (Exception ex)
            {
                // Not rethrown, so a failing group and all later groups are missing from the
                // output.
                LXGj148068.ERR("CalculateData 오류 : " + ex.Message, false);

            }

            return output;
        }
    }
}
