/*
 * Two validation scopes, each described by an AppTexts constant.
 */
using System.ComponentModel;
using FENLARIA.SL;

namespace FENLARIA.PL.Models;

public enum ValidateOption
{
    [Description(AppTexts.ACTIVE_PROJ)]
    PROJECT,
    
    [Description(AppTexts.SELECTED_PLAN)]
    PLAN,
}
