namespace FENLARIA.BL.Models;

/// <summary>
/// The project info bm.
/// </summary>
public class ProjectInfoBM : BaseBM
{
    /// <summary>
    /// The active area schema id.
    /// </summary>
    private string activeAreaSchemaId = "-1";

    /// <summary>
    /// The is cloud.
    /// </summary>
    private bool isCloud;

    /// <summary>
    /// The file path.
    /// </summary>
    private string filePath;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectInfoBM"/> class.
    /// </summary>
    public ProjectInfoBM()
    {
    }

    /// <summary>
    /// Gets or sets the active area schema id.
    /// </summary>
    public string ActiveAreaSchemaId { get => this.activeAreaSchemaId; set => this.activeAreaSchemaId = value; }

    /// <summary>
    /// Gets or sets a value indicating whether is cloud.
    /// </summary>
    public bool IsCloud { get => this.isCloud; set => this.isCloud = value; }

    /// <summary>
    /// Gets or sets the file path.
    /// </summary>
    public string FilePath { get => this.filePath; set => this.filePath = value; }
}
