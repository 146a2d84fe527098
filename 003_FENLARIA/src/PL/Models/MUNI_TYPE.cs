/*
 * Municipality types with explicit numbers: COMMON 0, JERUSALEM 1, TEL_AVIV 2, COMMON_2 3.
 * BNEI_BRAQ, TABABULI and NULL carry no description.
 */
using System.ComponentModel;
using FENLARIA.SL;

namespace FENLARIA.PL.Models;

public enum MUNI_TYPE
{
    [Description(AppTexts.MINHAL_HA_TIHNUN)]
    COMMON,
    
    [Description(AppTexts.COMMON_2)]
    COMMON_2 = 3,
    
    [Description(AppTexts.JERUSALEM)]
    JERUSALEM = 1,
    
    [Description(AppTexts.TELAVIV)]
    TEL_AVIV = 2,

    BNEI_BRAQ = 4,

    TABABULI = 5,

    /// <summary>No municipality chosen yet.</summary>
    NULL = -1,
}
