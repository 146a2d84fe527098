/*
 * Holds the settings of one area schema for WPF binding: municipality type, drawing scale, project
 * and lot data, building number and height, coordinates, description, elevation base and delta, a
 * sheet set map and the list of buildings. Each property has a private field and a setter that
 * stores the value through SetProperty and then raises PropertyChanged again by name. As a result,
 * every assignment notifies bindings, even one that leaves the value unchanged. No logic links the
 * properties, and nothing here validates them.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB.Architecture;
using FENLARIA.Utils;

namespace FENLARIA.PL.Models
{
    public class AreaSchemaDataPM : ObservableObject
    { 
        private MUNI_TYPE _muniType;
        private int _scale;
        private string _projectName;
        private int _lotArea;             
        private bool _assignBuildingNumber;
        private string _buildingNum;
        private int _buildingHeight;
        private int _coordX;
        private int _coordY;
        private string _description;
        private ElevationBaseEnum _elevationBase;
        /// <summary>
        /// The level and view template references are kept as plain strings rather than Revit
        /// element ids, so this model holds no reference into a Revit document.
        /// </summary>
        private string _relativeLevelId;
        private string _defaultViewTemplateId;
        /// <summary>
        /// A double, unlike the integer height and coordinates above. LevelPM reads an
        /// ElevationDelta from the active project's Data and subtracts it before it shows
        /// elevations.
        /// </summary>
        private double _elevationDelta;
        private Dictionary<string, string> _sheetSet;
        private ObservableCollection<BuildingPM> _buildings;
     
        public MUNI_TYPE MuniType
        {
            get => _muniType;
            set { SetProperty(ref _muniType, value); OnPropertyChanged(nameof(MuniType)); }
        }

        public int Scale
        {
            get => _scale;
            set { SetProperty(ref _scale, value); OnPropertyChanged(nameof(Scale)); }
        }

        public string ProjectName
        {
            get => _projectName;
            set { SetProperty(ref _projectName, value); OnPropertyChanged(nameof(ProjectName)); }
        }

        public int LotArea {
            get => _lotArea;
            set { SetProperty(ref _lotArea, value); OnPropertyChanged(nameof(LotArea)); }
        }

        public bool AssignBuildingNumber
        {
            get => _assignBuildingNumber;
            set { SetProperty(ref _assignBuildingNumber, value); OnPropertyChanged(nameof(AssignBuildingNumber)); }
        }

        public string BuildingNum
        {
            get => _buildingNum;
            set { SetProperty(ref _buildingNum, value); OnPropertyChanged(nameof(BuildingNum)); }
        }

        public int BuildingHeight
        {
            get => _buildingHeight;
            set { SetProperty(ref _buildingHeight, value); OnPropertyChanged(nameof(BuildingHeight)); }
        }

        public int CoordX
        {
            get => _coordX;
            set { SetProperty(ref _coordX, value); OnPropertyChanged(nameof(CoordX)); }
        }

        public int CoordY
        {
            get => _coordY;
            set { SetProperty(ref _coordY, value); OnPropertyChanged(nameof(CoordY)); }
        }

        public string Description
        {
            get => _description;
            set { SetProperty(ref _description, value); OnPropertyChanged(nameof(Description)); }
        }

        public ElevationBaseEnum ElevationBase
        {
            get => _elevationBase;
            set { SetProperty(ref _elevationBase, value); OnPropertyChanged(nameof(ElevationBase)); }
        }

        public string RelativeLevelId
        {
            get => _relativeLevelId;
            set { SetProperty(ref _relativeLevelId, value); OnPropertyChanged(nameof(RelativeLevelId)); }
        }

        public string DefaultViewTemplateId
        {
            get => _defaultViewTemplateId;
            set { SetProperty(ref _defaultViewTemplateId, value); OnPropertyChanged(nameof(DefaultViewTemplateId)); }
        }

        public double ElevationDelta
        {
            get => _elevationDelta;
            set { SetProperty(ref _elevationDelta, value); OnPropertyChanged(nameof(ElevationDelta)); }
        }

        /// <summary>
        /// Only replacing the whole dictionary raises a notification. Dictionary raises no change
        /// events of its own, so adding or removing entries leaves bound views unaware.
        /// </summary>
        public Dictionary<string, string> SheetSet
        {
            get => _sheetSet;
            set { SetProperty(ref _sheetSet, value); OnPropertyChanged(nameof(SheetSet)); }
        }

        /// <summary>
        /// Replacing the collection raises PropertyChanged through this setter. Adding or removing
        /// buildings raises CollectionChanged from the ObservableCollection itself. Changes inside
        /// a BuildingPM are reported by that item, not by this class.
        /// </summary>
        public ObservableCollection<BuildingPM> Buildings
        {
            get => _buildings;
            set { SetProperty(ref _buildings, value); OnPropertyChanged(nameof(Buildings)); }
        }
    }
}
