namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Tree item for a linked file instance, adding its integer X and Y coordinates. Coordinate
    /// changes also trigger the base DataFilledValidation.
    /// </summary>
    public class LinkPM : BasePM
    {
        //Attributes
        private int _CoordX;
        /// <summary>
        /// X coordinate of the selected linked file instance
        /// </summary>
        public int CoordX
        {
            get => _CoordX;
            set
            {
                SetProperty(ref _CoordX, value);
                OnPropertyChanged(nameof(CoordX));
            }
        }

        private int _CoordY;
        /// <summary>
        /// Y coordinate of the selected linked file instance
        /// </summary>
        public int CoordY
        {
            get => _CoordY;
            set
            {
                SetProperty(ref _CoordY, value);
                OnPropertyChanged(nameof(CoordY));
            }
        }

        //Metods
        public LinkPM() { }
    }
}
