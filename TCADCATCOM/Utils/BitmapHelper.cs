using System;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TCADCATCOM.PL.Models;

namespace TCADCATCOM.Utils
{
    /// <summary>Images of the add-in: files in its image folder, or png resources of its assembly.</summary>
    public static class BitmapHelper
    {
        /// <summary>
        /// Loads &lt;add-in folder&gt;\&lt;imgDir&gt;\&lt;imgName&gt;, else the resource
        /// "/&lt;assembly&gt;;component/&lt;imgDir&gt;/&lt;imgName&gt;"; null when there is neither.
        /// </summary>
        public static BitmapImage GetBitmapImage(string imgName, string appPath, string imgDir)
        {
            string file = Path.Combine(AddInDirectory(appPath), imgDir ?? string.Empty, imgName);
            if (File.Exists(file)) return Load(new Uri(file, UriKind.Absolute));
            try
            {
                string asmName = Path.GetFileNameWithoutExtension(appPath);
                return Load(new Uri($"pack://application:,,,/{asmName};component/{imgDir}/{imgName}", UriKind.Absolute));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>A tree icon; PngRsrc names a png resource (resources/img/{name}.png), File an image file.</summary>
        public static AppIcon CreateAppIcon(IconSourceType sourceType, string name, string appPath, string imgDir, string subIconKind = "")
        {
            return new AppIcon { SourceType = sourceType, Name = name, SubIconKind = subIconKind ?? string.Empty, AppPath = appPath, ImgDir = imgDir };
        }

        /// <summary>The image of an icon made by CreateAppIcon; AppIcon.Source calls it when first read.</summary>
        public static BitmapImage GetIconImage(AppIcon icon) => icon.SourceType == IconSourceType.PngRsrc
            ? GetBitmapImage(icon.Name + ".png", icon.AppPath, Path.Combine("resources", "img"))
            : GetBitmapImage(icon.Name, icon.AppPath, icon.ImgDir);

        public static BitmapSource ResizeBitmapSource(this BitmapSource img, double width, double height)
        {
            if (img == null) return null;
            var scaled = new TransformedBitmap(img, new ScaleTransform(width / img.PixelWidth, height / img.PixelHeight));
            scaled.Freeze();
            return scaled;
        }

        private static BitmapImage Load(Uri uri)
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = uri;
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        /// <summary>The folder of the add-in assembly named by appPath (loaded), else of the entry / this assembly.</summary>
        private static string AddInDirectory(string appPath)
        {
            string asmName = Path.GetFileNameWithoutExtension(appPath ?? string.Empty);
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!asm.IsDynamic && string.Equals(asm.GetName().Name, asmName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(asm.Location))
                    return Path.GetDirectoryName(asm.Location);
            }
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
