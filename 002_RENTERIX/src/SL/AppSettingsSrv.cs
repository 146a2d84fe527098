/*
 * Stores application settings as JSON in a settings subfolder under a caller-supplied directory,
 * through one shared instance exposed by App. Read and Write both build the file path through
 * getSettingsFilePath, which also creates the folder when it is missing. If loading fails, Read
 * writes defaults to disk and returns them.
 */
using System;
using System.IO;
using TCADCATCOM.SL;
using TCADCATCOM.DL.Models;

namespace RENTERIX.SL;

public class AppSettingsSrv : IAppSettingsSrv
{
    private const string FILE_TARGET = "app_settings.json";
    #region Singelton pattern
    private static volatile AppSettingsSrv instance;
    // Для потоко-безопасного создания объекта(так как могут  быть конкурирующие потоки за создание объекта и  сразу же за доступ к нему)
    private static object syncRoot = new Object();
    /// <summary>
    /// Возвращает созданный объект
    /// https://learn.microsoft.com/ru-ru/dotnet/csharp/programming-guide/classes-and-structs/how-to-implement-singleton
    /// </summary>
    public static IAppSettingsSrv App
    {
        // The lock is taken on every access, not only the first, so only the first caller
        // constructs the instance and every later caller gets that same object.
        get
        {
            // Запирает остальные потоки, чтобы можно было безопасно создать объект
            lock (syncRoot)
            {
                // Проверка, что объект не был еще инициализирован
                if (instance == null)
                {
                    instance = new AppSettingsSrv();
                }
            }
            return instance; // возвращаем объект
        }
    }
    #endregion

    public AppSettingsSrv()
    {        
    }

    public AppSettings Read(string assemblyDirectory)
    {
        // Any exception raised while building the path or reading the file ends up in the catch
        // below.
        try
        {
            var settings = HostApp.IHstApp.GetService<IJsonSrv>().Read<AppSettings>(getSettingsFilePath(assemblyDirectory));
            return settings;
        }
        catch (Exception e)
        {
            // Defaults are written back so the next Read finds a file; if checkDir failed the
            // first time, this second path call throws again and that exception leaves Read.
            AppSettings _settings = new AppSettings().CreateDefault();
            JsonSrv.App.Write(_settings, getSettingsFilePath(assemblyDirectory));
            return _settings;
        }
    }

    public bool Write(AppSettings model, string assemblyDirectory)
    {
        return JsonSrv.App.Write(model, getSettingsFilePath(assemblyDirectory));
    }

    /// <summary>
    /// Example: p = C:\Plugins gives C:\Plugins\settings\app_settings.json, and C:\Plugins\settings
    /// is created first if absent.
    /// </summary>
    private string getSettingsFilePath(string p)
    {
        string filePath = string.Empty;

        var folderPath = Path.Combine(p, "settings");
        checkDir(folderPath);

        filePath = Path.Combine(folderPath, FILE_TARGET);

        return filePath;
    }

    private static void checkDir(string dir_path)
    {
        DirectoryInfo targetDir = new DirectoryInfo(dir_path);
        try
        {
            if (!targetDir.Exists)
                targetDir.Create();
        }
        catch (Exception ex)
        {
            // Only the message of the caught exception is carried into the new one; its type is
            // lost.
            throw new Exception("Не удалось создать директорию: " + ex.Message);
        }
    }
      
}
