namespace FENLARIA.BL.Models;

using System;
using System.Collections.Generic;
using FENLARIA.DL.Models;
using FENLARIA.SL;

/// <summary>
/// The base bm.
/// </summary>
public class BaseBM
{
    /// <summary>
    /// The application settings.
    /// </summary>
    private ApplicationSettings applicationSettings;

    /// <summary>
    /// The id.
    /// </summary>
    private string id;

    /// <summary>
    /// The element id.
    /// </summary>
    private string elementId;

    /// <summary>
    /// The name.
    /// </summary>
    private string name;

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseBM"/> class.
    /// </summary>
    public BaseBM()
    {
        // Every instance, including every subclass, reads the settings from the host's
        // IApplicationSettingsService at construction. The reference is stored once and never
        // re-read by this class.
        this.ApplicationSettings = HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings;
    }

    /// <summary>
    /// Gets the application settings.
    /// </summary>
    public ApplicationSettings ApplicationSettings { get => this.applicationSettings; private set => this.applicationSettings = value; }

    /// <summary>
    /// Gets or sets the id.
    /// </summary>
    public string Id { get => this.id; set => this.id = value; }

    /// <summary>
    /// Gets or sets the element id.
    /// </summary>
    public string ElementId { get => this.elementId; set => this.elementId = value; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name { get => this.name; set => this.name = value; }

    /// <summary>
    /// The valid.
    /// </summary>
    /// <param name="validationData">The validation data.</param>
    /// <returns>The <see cref="List"/> of <see cref="Exception"/>.</returns>
    public virtual List<Exception> Valid(BaseValidationData validationData = null)
    {
        // Returns a new empty list, which means no problems; validationData is not read here.
        return new List<Exception>();
    }

    /// <summary>
    /// Stores the value in the field and tells whether it changed.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        return true;
    }
}
