namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Resource keys of the sheet-export messages; callers read them through nameof.
    /// </summary>
    public enum NG_MsgEn
    {
        NG_MSG_EN_ERROR_EXPORT_VALIDATIONS_CONTEXT,
        NG_MSG_EN_ERROR_INVALID_PATH,
        NG_MSG_EN_ERROR_NOT_EXIST_PATH,
        NG_MSG_EN_EXPORT_SUCCESS,
        NG_MSG_EN_FOLDER_BROWSER_DIALOG_TITLE,
        NG_MSG_EN_INVALID_PATH,
        NG_MSG_EN_INVALID_SHEET_NAME_TITLE,
        NG_MSG_EN_SELECT_SHEETS_CONTINUOUSLY_CONTEXT,
        NG_MSG_EN_SELECT_SHEETS_CONTINUOUSLY_TITLE,
        NG_MSG_EN_VALIDATE_BLOCKING_EXPORT_CONTEXT,
    }
}
