/*
 * Chooses the elevation base, valued 0 to 3. PROJECT, ABSOLUTE and RELATIVE carry AppTexts
 * descriptions, while ZERO has none.
 */
using System.ComponentModel;
using FENLARIA.SL;

namespace FENLARIA.PL.Models;

public enum ElevationBaseEnum
{
    [Description(AppTexts.BASE_PROJ_BASE_POINT)]
    PROJECT,
    
    [Description(AppTexts.BASE_PROJ_SURVEY_POINT)]
    ABSOLUTE,
    
    [Description(AppTexts.BASE_PROJ_RELATIVE_LEVEL)]
    RELATIVE,

    /// <summary>Elevations as they are, from zero.</summary>
    ZERO,
}
