/*
 * Adds a user-entered area value and an asset string to the base usage-type data, each raising
 * change notifications when set.
 */
using FENLARIA.DL.Models;

namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Common Area Data Project Model
    /// </summary>
    public class CommonAreaDataPM : BaseAreaDataPM
    {
        #region Public Propeties

        private double _areaByUser;
        /// <summary>
        /// Area by User
        /// </summary>
        public double AreaByUser
        {
            get => _areaByUser;
            set
            {
                SetProperty(ref _areaByUser, value);
                OnPropertyChanged(nameof(AreaByUser));
            }
        }

        private string _asset;
        /// <summary>
        /// Asset
        /// </summary>
        public string Asset
        {
            get => _asset;
            set
            {
                SetProperty(ref _asset, value);
                OnPropertyChanged(nameof(Asset));
            }
        }

        #endregion
    }
}
