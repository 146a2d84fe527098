/*
 * Loads an image from the FENLARIA assembly's Resources folder through a WPF pack URI, logging and
 * returning null when the name is blank or the image cannot be loaded.
 */
using System;
using System.Windows.Media.Imaging;
using FENLARIA.SL;

namespace FENLARIA.Utils;
public class ResourceHelper
{
    public static BitmapImage GetBitmapImage(string name)
    {
        BitmapImage imageSource = null;
        string assemblyShortName = "FENLARIA";
        if (string.IsNullOrWhiteSpace(name))
        {
            LogSrv.Instance.Error("Resource name is null or empty.");
            return null;
        }
        // Trimming spaces and slashes turns " icons/add.png/" into Resources/icons/add.png; a name
        // made only of slashes becomes empty and is caught below by the trailing-slash check.
        name = name.Trim().TrimStart('/').TrimEnd('/');
        string uriPath = string.Format("pack://application:,,,/{0};component/Resources/{1}",
            assemblyShortName, name);

        if (uriPath.EndsWith("/"))
        {
            LogSrv.Instance.Error("Resource name is empty (ends with '/'): " + uriPath);
            return null;
        }

        Uri resourceUri = new Uri(uriPath);
        try
        {
            imageSource = new BitmapImage(resourceUri);
        }
        catch (Exception ex)
        {
            LogSrv.Instance.Error($"Failed to load resource: {name}. URI: {resourceUri}. Error: {ex.Message}");
            LogSrv.Instance.Error("Stack trace: " + ex.StackTrace);
            imageSource = null;
        }

        return imageSource;
    }
}
