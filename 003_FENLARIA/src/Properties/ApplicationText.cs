namespace FENLARIA.Properties
{
    /// <summary>Keys of the application's texts; the texts themselves come from lang/res-tr.json.</summary>
    public static class ApplicationText
    {
        public const string DW_REMOVE_QUESTION = nameof(DW_REMOVE_QUESTION);
        public const string DW_REMOVE_QUESTION_BRANCH = nameof(DW_REMOVE_QUESTION_BRANCH);
        public const string PROCESS_COMPLETED = nameof(PROCESS_COMPLETED);
        public const string TG_REMOVE_SHEETS = nameof(TG_REMOVE_SHEETS);
    }

    /// <summary>Keys of the exception texts; the texts themselves come from lang/res-tr.json.</summary>
    public static class ExceptionText
    {
        public const string EX_DATAERR_PROJECT = nameof(EX_DATAERR_PROJECT);
        public const string EX_DATAERR_PROJECT_SHEET_PROBLEMS = nameof(EX_DATAERR_PROJECT_SHEET_PROBLEMS);
        public const string EX_DATAERR_PROJECT_VALIDATION = nameof(EX_DATAERR_PROJECT_VALIDATION);
        public const string EX_EXPORT_CANT_BASE_ON_PRJ_ERROR = nameof(EX_EXPORT_CANT_BASE_ON_PRJ_ERROR);
        public const string EX_EXPORT_PATH_NOT_EXIST = nameof(EX_EXPORT_PATH_NOT_EXIST);
    }
}
