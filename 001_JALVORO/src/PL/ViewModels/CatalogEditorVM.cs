/*
 * Dialog view model for the catalog editor. It keeps the model's own UnitsCatalogs collection, so
 * changes to its contents are seen through the model that the caller reads after the dialog
 * closes.
 */
using TCADCATCOM.PL.Models;
using System.Collections.ObjectModel;

namespace RENTERIX.PL.ViewModels
{
    public class CatalogEditorVM : BaseDialogVM
    {

        ObservableCollection<UnitsCatalogM> unitsCatalogs = new ObservableCollection<UnitsCatalogM>();
        public ObservableCollection<UnitsCatalogM> UnitsCatalogs
        {
            get { return unitsCatalogs; }
            set
            {
                SetProperty(ref unitsCatalogs, value);
                OnPropertyChanged(nameof(UnitsCatalogs));
            }
        }

        public CatalogEditorVM(CatalogEditorM model)
        {
            UnitsCatalogs = model.UnitsCatalogs;
        }
    }
}
