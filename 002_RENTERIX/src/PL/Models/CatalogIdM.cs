/*
 * A bindable model that holds one string identifier and raises a change notification whenever Id
 * is set.
 */
using TCADCATCOM.PL.Models;

namespace RENTERIX.PL.Models
{
    public class CatalogIdM : BaseM
    {
        #region DataMembers
        string _Id;

        public string Id
        {
            get { return _Id; }
            set { SetProperty(ref _Id, value); OnPropertyChanged(); }
        }

        #endregion

    }
}
