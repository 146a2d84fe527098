/*
 * Provides file tools for the UI: listing a folder's subdirectories, copying a chosen PNG to the
 * clipboard as base64, and converting between encrypted .cat.json catalog files and plain JSON
 * text through IEncryptionSrv. Choosing and saving files go through IRvtDlgSrv dialogs. Failures
 * in the interactive tools are logged instead of thrown.
 */
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Dml;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using TCADCATCOM.DL.Models;
using TCADCATCOM.SL;
using RENTERIX.PL.Models;

namespace RENTERIX.SL
{
    public class FileSrv : IFileSrv
    {
        public FileSrv()
        {
        }

        /// <summary>
        /// Wraps only the immediate subdirectories of rootDir; files are not listed, and a missing
        /// directory throws out of this method because nothing catches it.
        /// </summary>
        public List<TreeFileSysData> GetFolderContent(DirectoryInfo rootDir)
        {
            List<TreeFileSysData> resLst = new List<TreeFileSysData>();
            var dic = rootDir.GetDirectories();

            foreach (System.IO.DirectoryInfo item in dic)
            {
                TreeDirectoryData tdd = new TreeDirectoryData(item);
                resLst.Add(tdd);
            }
            return resLst;
        }

        public void ImageToBase64()
        {
            try
            {
                var svc = HostApp.IHstApp.GetService<IRvtDlgSrv>();
                string filePath = string.Empty;
                string title = "تبدیل تصویر به کد رینگی";
                string filter = "png|*.png";

                // When SelectFileDialog returns false nothing happens; the clipboard needs an STA
                // thread, otherwise setting it throws and the error is logged.
                if (svc.SelectFileDialog(out filePath, title, filter))
                {
                    byte[] byteArrray = File.ReadAllBytes(filePath);
                    var txt = Convert.ToBase64String(byteArrray);
                    System.Windows.Forms.Clipboard.SetText(txt);
                    HostApp.IHstApp.GetService<IRvtDlgSrv>().Info("کد رینگی در کلیپبرد قرار گرفت", "");
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"مشکل در تبدیل تصویر به کد رشته ای {ex.Message}");
            }
        }

        public void CatDecryptToJson()
        {
            try
            {
                var dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
                var esrv = HostApp.IHstApp.GetService<IEncryptionSrv>();

                string filePath = string.Empty;
                string openTitle = "انتخاب فایل کاتالوگ جهت رمزگشایی";
                string filter = "فایل کاتالوگ|*.cat.json";
                string convertedTxtFile = string.Empty;
                if (dlgSrv.SelectFileDialog(out filePath, openTitle, filter))
                {
                    var dataStr = File.ReadAllText(filePath);
                    convertedTxtFile = esrv.DecryptCatalog(dataStr);
                }

                // The save step sits outside the if, so it runs even when no file was picked, with
                // convertedTxtFile still empty.
                var titlle = "ذخیره فایل متنی جیسون ";
                // The default save name drops only the last extension: "x.cat.json" is offered as
                // "x.cat".
                var saveFileName = dlgSrv.SaveFileDialogShow(titlle, System.IO.Path.GetDirectoryName(filePath), System.IO.Path.GetFileNameWithoutExtension(filePath));
                File.WriteAllText(saveFileName, convertedTxtFile);
            }
            catch (Exception ex)
            {
                // Any failure, including a decrypt error, shows a generic warning and logs the
                // exception message.
                HostApp.IHstApp.GetService<IRvtDlgSrv>().Warning($@"مشکل در رمزگشایی و تبدیل کاتالوگ
                    ");
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"{ex.Message}");
            }
        }

        public void JsonEncryptToCat()
        {
            try
            {
                var dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
                var esrv = HostApp.IHstApp.GetService<IEncryptionSrv>();

                string filePath = string.Empty;
                string openTitle = "انتخاب فایل متنی جیسون جهت رمزگذاری";
                string filter = "فایل جیسون|*.txt";
                string convertedCatFile = string.Empty;
                if (dlgSrv.SelectFileDialog(out filePath, openTitle, filter))
                {
                    var dataStr = File.ReadAllText(filePath);
                    // EncryptCatalog zips and then encrypts the text, so the result can be opened
                    // again by CatDecryptToJson or GetCatalogM.
                    convertedCatFile = esrv.EncryptCatalog(dataStr);
                }

                var titlle = "ذخیره فایل کاتالوگ";
                // As in CatDecryptToJson, this runs whether or not a file was picked; "x.txt" is
                // offered as "x".
                var saveFileName = dlgSrv.SaveFileDialogShow(titlle, System.IO.Path.GetDirectoryName(filePath), System.IO.Path.GetFileNameWithoutExtension(filePath));
                File.WriteAllText(saveFileName, convertedCatFile);
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<IRvtDlgSrv>().Warning($@"مشکل در رمزگذاری و تبدیل فایل جیسون 
                    ");
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"{ex.Message}");
            }
        }
    }
}
