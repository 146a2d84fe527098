/*
 * Export options with their defaults: output goes to SD.DEFAULT_EXPORT_PATH, the open, block and
 * DWFX switches are on, and element properties are on. Areas, textures, model-directory path and
 * validation before export are off, and image quality is medium.
 */
using FENLARIA.PL.Models;

namespace FENLARIA.DL.Models
{
    public class ExportSettings
    {

        public string ExportPath { get; set; } = SD.DEFAULT_EXPORT_PATH;


        public bool IsOpenExport { get; set; } = true;
        public bool IsUseBlocks { get; set; } = true;
        public bool IsOpenExcelExport { get; set; } = true;
        public bool IsUseModelDirectoryPath { get; set; } = false;
        public bool IsExportDwfx { get; set; } = true;
        public bool IsInsertDwfx { get; set; } = true;

        public bool ElementProperties { get; set; } = true;
        public bool ExportAreas { get; set; } = false;
        public bool ExportTextures { get; set; } = false;
        public bool IsValidateBeforeExport { get; set; } = false;

        public IMAGE_QUALITY ImageQuality { get; set; } = IMAGE_QUALITY.MEDIUM;

        /// <summary>
        /// Created with the instance, so a new object already carries the default sheet limits.
        /// </summary>
        public SheetConfiguration SheetConfiguration { get; set; } = new SheetConfiguration();
    }
}
