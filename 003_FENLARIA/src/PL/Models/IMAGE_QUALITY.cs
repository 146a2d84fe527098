/*
 * Four export quality levels, LOW to PRESENTATION, valued 0 to 3. Each carries an AppTexts
 * description.
 */
using System.ComponentModel;
using FENLARIA.SL;

namespace FENLARIA.PL.Models;

public enum IMAGE_QUALITY
{
    [Description(AppTexts.IMG_QUALITY_LOW)]
    LOW,
    
    [Description(AppTexts.IMG_QUALITY_MEDIUM)]
    MEDIUM,
    
    [Description(AppTexts.IMG_QUALITY_HIGH)]
    HIGH,
    
    [Description(AppTexts.IMG_QUALITY_PRESENTATION)]
    PRESENTATION
}
