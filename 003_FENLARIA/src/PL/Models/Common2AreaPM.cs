/*
 * Gives the second common-area kind its own bulk swap and name-based code lookup. The lookup uses
 * the COMMON_2 code type. The swap exchanges new and previous usage types on every selected area
 * of this kind inside one transaction group.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.SL;


namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Common2 Area Project Model
    /// </summary>
    public class Common2AreaPM : CommonAreaPM
    {
        #region Public Methods

        /// <summary>
        /// Selects the affected elements in the view first, then swaps and saves each item while
        /// advancing progress. Any exception resets the loading and service flags and is logged.
        /// StopLong runs in every case.
        /// </summary>
        public override async void OpenSettings2(object obj)
        {
            try
            {
                ObservableCollection<Common2AreaPM> selectedItems = this.GetSelectedItems<Common2AreaPM>();

                await ViewsManager.SelectElements(selectedItems.Select(x => x.Id).ToList());
                StatusManager.StartLong(selectedItems.Count, true);

                //Запуск транзакции
                await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource(FENLARIA.ResourceStrings._40548), async () =>
                {
                    foreach (Common2AreaPM item in selectedItems)
                    {
                        // Both values are read before either is written, so the exchange cannot
                        // lose one. Example: new A and prev B become new B and prev A. Each
                        // assignment also clears that field's ComboBox filter.
                        MuniCodePM temp = item.Data.UsageTypeNew;
                        MuniCodePM temp2 = item.Data.UsageTypePrev;
                        item.Data.UsageTypeNew = temp2;
                        item.Data.UsageTypePrev = temp;
                        await ProjectService.SaveAreaData(item);
                        StatusManager.UpdateProgress();
                    };
                });
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                StatusManager.IsService = false;
                WriteError(ex);
            }
            finally
            {
                StatusManager.StopLong();
            }
        }

        public override async Task SetMuniCodeByName()
        {
            try
            {
                // A missing match leaves the current new usage type unchanged, but the area data
                // is still saved.
                MuniCodePM muniCode = ProjectService.GetMuniCodeByName(this.Name, MUNI_TYPE.COMMON_2);
                if (muniCode != null)
                {
                    this.Data.UsageTypeNew = muniCode;
                }
                await ProjectService.SaveAreaData(this);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }

        #endregion
    }
}
