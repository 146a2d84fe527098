/*
 * Returns an exception's full text with stack trace, or only its message, depending on the
 * IsLogStackTrace application setting.
 */
using FENLARIA.SL;

namespace FENLARIA.Utils
{
    public static class ExceptionMsg
    {
        public static string GetMsg(this System.Exception ex)
        {
            // The setting is fetched on every call, not cached here.
            bool isFullStackTrace = HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.IsLogStackTrace;
            string result = string.Empty;
            if (isFullStackTrace)
            {
                result = ex.ToString();
            }
            else
            {
                result = ex.Message;
            }
            return result;
        }
    }
}
