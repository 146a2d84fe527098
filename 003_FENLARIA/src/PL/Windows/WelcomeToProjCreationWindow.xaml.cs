/*
 * Shows a short welcome dialog that closes itself one second after its content first renders, or
 * sooner when Escape is pressed or the image is clicked, and each way out logs its own localized
 * message before closing.
 */
using System.Windows;
using System.Windows.Input;
using FENLARIA.MISC.LOC;
using FENLARIA.SL;
using System.Threading.Tasks;



namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика взаимодействия для WelcomeToProjCreationWindow.xaml
    /// </summary>
    public partial class WelcomeToProjCreationWindow: BaseDialogWindow
    {
        public WelcomeToProjCreationWindow()
        {
            // The one-second delay is awaited from a handler running on the UI thread, so the log
            // call and Close resume on the dispatcher.
            this.ContentRendered += async (_, _) =>
            {
                await Task.Delay(1000);
                LogSrv.Instance.Info(ProstavitelTAKRemasterLoc.Wellcome_5);
                Close();
            }; ;
            InitializeComponent();
            this.KeyDown += (s, e) => { if (e.Key == Key.Escape) { LogSrv.Instance.Info(ProstavitelTAKRemasterLoc.Wellcome_3); Close();  } };
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs a)
        {
            LogSrv.Instance.Info(ProstavitelTAKRemasterLoc.Wellcome_4);
            Close();
        }
    }
}
