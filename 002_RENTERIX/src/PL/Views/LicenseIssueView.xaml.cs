using System.Windows.Controls;

using TCADCATCOM.Utils;

using ww = System.Windows;

namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для LicenseIssue.xaml </summary>
    public partial class LicenseIssueView : BaseDialogView
    {
        private string fldImgFolder = "Images";

        private string fldAsmName = "RENTERIX";
        public LicenseIssueView()
        {
            InitializeComponent();
        }

        private void This_Loaded(object sender, ww.RoutedEventArgs e)
        {
            // Looks the Image up by its x:Name from the XAML.
            Image elvadexImg = (Image)FindName("ElvadexImg");

            // Loads forgot.png from the Images folder of the RENTERIX assembly.
            System.Windows.Media.Imaging.BitmapImage imgElvadex = BitmapHelper.GetBitmapImage("forgot.png", fldAsmName, fldImgFolder);

            elvadexImg.Source = imgElvadex;
        }
    }
}
