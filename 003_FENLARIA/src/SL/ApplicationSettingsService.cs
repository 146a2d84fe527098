using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using FENLARIA.DL.Models;

namespace FENLARIA.SL
{
    /// <summary>
    /// <strong>ApplicationSettingsService</strong><br></br>
    /// This the concrete service that implement the interface <see cref="IApplicationSettingsService"/>
    /// It's can be registered to a service provider like any injected service known from WPF MVVM pattern development  
    /// </summary>
    public class ApplicationSettingsService : IApplicationSettingsService
    {
        private readonly IJsonSrv _JsonSrv;
        private ApplicationSettings _ApplicationSettings;
        /// <summary>
        /// This class only creates the cache. Entries are added and read through
        /// RvtViewStatesCache.
        /// </summary>
        private readonly Dictionary<string, ViewState> _RvtViewStatesCache;

        /// <summary>
        /// this object contains all the application settings
        /// </summary>
        public ApplicationSettings ApplicationSettings { get => _ApplicationSettings; private set => _ApplicationSettings = value; }

        /// <summary>
        /// this object contains all the Revit ViewStates 
        /// </summary>
        public Dictionary<string, ViewState> RvtViewStatesCache => _RvtViewStatesCache;

        /// <summary>
        /// this constructor is created to inject the IJsonSrv that help to 
        /// manipulate the Json file ( ApplicationSettings)
        /// </summary>
        /// <param name="jsonSrv">a Json Service that help to manipulate json file </param>
        public ApplicationSettingsService(IJsonSrv jsonSrv)
        {
            _JsonSrv = jsonSrv;
            _RvtViewStatesCache = new Dictionary<string, ViewState>();
        }

        /// <summery>
        /// this method load the preferences for the applications (_ApplicationSettings) 
        /// from the config Json file which it's path is specified in <see cref="SD.APP_CONFIG_FILE_PATH"/>.
        /// at start if the file doesn't existe the object will be constructed with default values and settings .
        /// </summery>
        public void Load()
        {
            // Defaults are created before the file check, so a missing file leaves the default
            // settings. If the read throws, the defaults also remain.
            _ApplicationSettings = new ApplicationSettings();

            if (!File.Exists(SD.APP_CONFIG_FILE_PATH))
                return;
            try
            {
                // The file is encrypted and is read with ReadDecr, which must stay paired with the
                // WriteEnc call in Save.
                _ApplicationSettings = _JsonSrv.ReadDecr<ApplicationSettings>(SD.APP_CONFIG_FILE_PATH);

                // A stored file can lack entries that the defaults contain, so they are filled in
                // after every successful read.
                EnsureDefaultEventsExist();

                EnsureNewainvalidExist();
            }
            catch (Exception ex)
            {
                var _ExceptionMsg = ResourceEmbeddedSrv.Instance.GetResource(SD.MSG_UNABLE_READ_APP_SETTINGS);
                _ExceptionMsg += SD.SEMICOLON + ex.Message;
                // Read failures are only logged, unlike Save, which throws.
                LogSrv.Instance.Error(_ExceptionMsg);
            }
        }

        private void EnsureNewainvalidExist()
        {
            //Retrieve current configured validation options
            var _CurrentSettings = ApplicationSettings.BehavioursSettings.ValidationConfiguration;
            var _DefaultSettings = new BehavioursSettings().ValidationConfiguration;

            // Add any new options from the default configuration that don't exist in the current settings
            if (_DefaultSettings.Count > _CurrentSettings.Count)
            {
                foreach (var option in _DefaultSettings)
                {
                    // Options are matched by Option value. Stored entries keep their own settings,
                    // and only absent options take the default instance.
                    if (!_CurrentSettings.Any(x => x.Option == option.Option))
                    {
                        ApplicationSettings.BehavioursSettings.ValidationConfiguration.Add(option);
                    }
                }
            }

        }

        private void EnsureDefaultEventsExist()
        {
            // AREA and AREA_PLAN double-click entries are added with SHOW only when absent. An
            // existing entry keeps whatever event it has.
            var _TreeViewDoubleClickEvents = ApplicationSettings.UserInterfaceSettings.TreeViewEvents.DoubleClickNodeEvents;

            if (!_TreeViewDoubleClickEvents.Any(x => x.Name == NODE_NAME.AREA))
            {
                _TreeViewDoubleClickEvents.Add(new NodeEvent() { Name = NODE_NAME.AREA, Event = NODE_EVENTS.SHOW });
            }
            if (!_TreeViewDoubleClickEvents.Any(x => x.Name == NODE_NAME.AREA_PLAN))
            {
                _TreeViewDoubleClickEvents.Add(new NodeEvent() { Name = NODE_NAME.AREA_PLAN, Event = NODE_EVENTS.SHOW });
            }
        }

        /// <summary>
        /// this method save and overwrite the preferences for the applications (_ApplicationSettings) 
        /// to the config Json file which it's path is specified in <see cref="SD.APP_CONFIG_FILE_PATH"/>.
        /// </summary>
        /// <param name="applicationSettings"> the object to save to the specified file.</param>
        public void Save(ApplicationSettings applicationSettings)
        {
            // A null argument changes nothing and writes nothing.
            if (applicationSettings == null)
                return;

            _ApplicationSettings = applicationSettings;
            Save();
        }
        /// <summery>
        /// this method write the the current settings (_ApplicationSettings) to the config Json file
        /// which it's path is specified in <see cref="SD.APP_CONFIG_FILE_PATH"/>.
        /// </summery>
        public void Save()
        {
            try
            {
                // The app data folder is created if it is absent before the settings file is
                // written.
                if (!Directory.Exists(SD.APP_DATA_FOLDER_PATH))
                    Directory.CreateDirectory(SD.APP_DATA_FOLDER_PATH);

                _JsonSrv.WriteEnc(_ApplicationSettings, SD.APP_CONFIG_FILE_PATH);
            }
            catch (Exception ex)
            {
                // The resource message, the separator and the original message are joined, and the
                // original exception is kept as the inner one.
                throw new Exception(
                    $"{ResourceEmbeddedSrv.Instance.GetResource(SD.MSG_UNABLE_WRITE_APP_SETTINGS)}{SD.SEMICOLON}{ex.Message}",
                    ex
                );
            }
        }
    }
}
