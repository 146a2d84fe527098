/*
 * Gathers WPF image helpers and assembly diagnostics. Images are addressed by name through one
 * pack URI pattern into the RENTERIX assembly's resources/img folder, while GeometryToImage
 * renders a vector geometry into an in-memory PNG bitmap. AssemblyDirectory resolves the folder of
 * the executing assembly and also feeds AppHelpPath. ListLoadedDlls writes one log line per
 * assembly in the current application domain through the host's log service.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Reflection;
using TCADCATCOM.SL;
using Shape = System.Windows.Shapes.Shape;

namespace RENTERIX.Utils;

public class ResourceHelper
{
    private static string uri_key_format = $@"pack://application:,,,/RENTERIX;component/resources/img/{{0}}.png";

    /// <summary>
    /// Evaluated once when the type initialises: the help file is expected at
    /// RENTERIX_Help\RENTERIX_Help.chm beside the assembly.
    /// </summary>
    public static string AppHelpPath = Path.Combine(AssemblyDirectory, "RENTERIX_Help", "RENTERIX_Help.chm");
    public static ImageSource GetImageSource(string name)
    {
        // The pattern always yields an absolute pack URI, so RelativeOrAbsolute resolves the same
        // way as Absolute in GetImageUri and GetImage.
        var uri = new Uri(string.Format(uri_key_format, name), UriKind.RelativeOrAbsolute);
        ImageSource imageSource = new BitmapImage(uri);
        return imageSource;
    }

    public static Uri GetImageUri(string name)
    {
        var uri = new Uri(string.Format(uri_key_format, name), UriKind.Absolute);        
        return uri;
    }

    public static BitmapImage GeometryToImage(Geometry geometry, Color color)
    {
        // Устанавливаем размеры картинки
        int width = 36;
        // Because the Path below uses Stretch.Fill at this same size, the geometry is scaled to
        // fill the whole 36 by 36 box whatever its own aspect ratio.
        int height = 36;

        // Создаем контейнер и компонуемешь
        Canvas canvas = new Canvas
        {
            Width = width,
            Height = height,
            Background = new SolidColorBrush(Colors.Transparent)
        };

        // Создаем путь и были геометрии и цвета
        System.Windows.Shapes.Path path = new System.Windows.Shapes.Path
        {
            Data = geometry,
            Stretch = Stretch.Fill,
            Fill = new SolidColorBrush(color),
            Width= width, Height= height
        };

        // Добавляем путь в канвас
        canvas.Children.Add(path);

        // Задаем размер канвас
        System.Windows.Size size = new System.Windows.Size(width, height);
        // The canvas is never placed in a visual tree, so Measure and Arrange must be called by
        // hand to give it a layout before it is rendered.
        canvas.Measure(size);
        canvas.Arrange(new Rect(size));

        // Конвертируем ланвас в битмап объект
        RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
            (int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
        // At 96 DPI one device-independent unit equals one pixel, so the bitmap is exactly 36 by
        // 36 pixels.
        renderBitmap.Render(canvas);

        // и кодируем в потоке
        PngBitmapEncoder pngImage = new PngBitmapEncoder();
        pngImage.Frames.Add(BitmapFrame.Create(renderBitmap));
        using (MemoryStream memoryStream = new MemoryStream())
        {
            pngImage.Save(memoryStream);
            // Save leaves the position at the end of the stream, so it is rewound before decoding.
            memoryStream.Position = 0;

            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.StreamSource = memoryStream;
            // OnLoad makes the decoder read all pixels during EndInit, so the image stays usable
            // after the using block disposes the stream.
            img.CacheOption = BitmapCacheOption.OnLoad;
            // The decoded image is turned 180 degrees relative to the geometry as drawn.
            img.Rotation = Rotation.Rotate180;
            img.EndInit();
            return img;
        }
    }

    public static Image GetImage(string name)
    {
        var uri = new Uri(string.Format(uri_key_format, name), UriKind.Absolute);
        ImageSource imageSource = new BitmapImage(uri);
        Image image = new Image();
        image.Source = imageSource;
        return image;
    }    



    /// <summary> Путь к директори сборки
    /// взят тут: https://stackoverflow.com/a/283917/11529743
    /// </summary>
    public static string AssemblyDirectory
    {
        get
        {
            string codeBase = Assembly.GetExecutingAssembly().Location;
            UriBuilder uri = new UriBuilder(new Uri(codeBase));
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
    }

    /// <summary>
    /// Просмотр информации о библиотеках
    /// взят тут: https://forums.autodesk.com/t5/revit-api-forum/access-all-reference-within-loaded-dlls/m-p/11646623
    /// </summary>
    /// <param name="mi"></param>
    public static void DisplayAttributes(int indent, MemberInfo mi)
    {
        // Passing false reads only attributes declared on the member itself, not inherited ones;
        // with none, the method returns before writing anything.
        object[] attribs = mi.GetCustomAttributes(false);
        if (attribs.Length == 0) return;
        Display(indent + 1, "Attribs: ");
        foreach (object o in attribs)
            Display(indent + 2, "{0}", o.ToString());
    }

    /// <summary>
    /// Просмотр информации о библиотеках
    /// взят тут: https://forums.autodesk.com/t5/revit-api-forum/access-all-reference-within-loaded-dlls/m-p/11646623
    /// </summary>
    /// <param name="indent"></param>
    /// <param name="format"></param>
    /// <param name="param"></param>
    public static void Display(int indent, string format, params object[] param)
    {
    }

    /// <summary>
    /// Просмотр информации о библиотеках
    /// взят тут: https://forums.autodesk.com/t5/revit-api-forum/access-all-reference-within-loaded-dlls/m-p/11646623
    /// </summary>
    public static void ListLoadedDlls()
    {
        var logSrv = HostApp.IHstApp.GetService<ILogSrv>();

        // Enumerate all assemblies loaded in the current application domain.
        var alist = AppDomain.CurrentDomain.GetAssemblies()
            .OrderBy(a => a.GetName().Name);

        foreach (var a in alist)
        {
            AssemblyName aname = a.GetName();

            // This text is kept when Location is empty or when reading it throws, which .NET does
            // for dynamic assemblies.
            string location = "Unable to load assembly - perhaps it is in the GAC?";

            try
            {
                if (!string.IsNullOrEmpty(a.Location))
                    location = a.Location;
            }
            catch 
            {
                if(logSrv != null)
                    logSrv.ERR("Ошибка получения информации о сборке " + aname.Name);
                else
                    logSrv.ERR("ОШибка получения информации обо всех сборках");
            }
            // One INF line is written per assembly after the try, whether or not its location
            // could be read.
            logSrv.INF($"{aname.Name}, Версия: {aname.Version}, {location}");
        }
    }
}
