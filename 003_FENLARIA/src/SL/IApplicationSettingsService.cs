using FENLARIA.DL.Models;

namespace FENLARIA.SL;

public interface IApplicationSettingsService
{
    public ApplicationSettings ApplicationSettings { get; }
    
    public Dictionary<string, ViewState> RvtViewStatesCache { get; }
    
    /// <summary>
    ///  Must call this method after app start
    /// </summary>
    public void Load();
    /// <summary>
    /// One Save overload takes a settings object; the other takes no arguments.
    /// </summary>
    public void Save(ApplicationSettings applicationSettings);
    public void Save();
}
