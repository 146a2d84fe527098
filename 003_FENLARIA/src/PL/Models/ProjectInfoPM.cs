namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Project-level data: active area-scheme id, cloud or local import flag, and the file path for
    /// saving and loading. IsCloud defaults to false, meaning local import. Each assignment
    /// triggers the base DataFilledValidation.
    /// </summary>
    public class ProjectInfoPM : BasePM
    {
        //Attributes

        private string _ActiveAreaSchemaId;
        /// <summary>
        /// Represents id-link for the active area-scheme.It is located in ProjectPM, because area-scheme's object country of residence is Revit Document. 
        /// Also it is useful to automatically load active-area-scheme after Revit Document open from the local storage.
        /// </summary>
        public string ActiveAreaSchemaId
        {
            get => _ActiveAreaSchemaId;
            set
            {
                SetProperty(ref _ActiveAreaSchemaId, value);
                OnPropertyChanged(nameof(ActiveAreaSchemaId));
            }
        }

        private bool _IsCloud = false;
        /// <summary>
        /// Flag that defines cloud or local procedure of an area-scheme import
        /// </summary>
        public bool IsCloud
        {
            get => _IsCloud;
            set
            {
                SetProperty(ref _IsCloud, value);
                OnPropertyChanged(nameof(IsCloud));
            }
        }

        private string _FilePath;
        /// <summary>
        /// Project file path for PM data saving and loading
        /// </summary>
        public string FilePath
        {
            get => _FilePath;
            set
            {
                SetProperty(ref _FilePath, value);
                OnPropertyChanged(nameof(FilePath));
            }
        }

        //Metods        
        public ProjectInfoPM() { }

    }
}
