/*
 * Lists three color fill schemes. Each description is an AppTexts constant, because attribute
 * arguments must be compile-time constants.
 */
using System.ComponentModel;
using FENLARIA.SL;

namespace FENLARIA.PL.Models;

public enum COLOR_FILL_SCHEME
{
    [Description(AppTexts.COLOR_FILL_SCHM_COMMON)]
    COMMON,
    
    [Description(AppTexts.COLOR_FILL_SCHM_JERUSALEM)]
    JERUSALEM,
    
    [Description(AppTexts.COLOR_FILL_SCHM_TEL_AVIV)]
    TEL_AVIV
}
