/*
 * Shows an XPS help document in the window's document viewer, chosen by the active project's
 * municipality type. On the first Loaded event the embedded resource is copied into memory, opened
 * as a package, registered in PackageStore under a unique URI and wrapped in an XpsDocument. The
 * three fields hold these objects until CleanupXpsResources releases them, either when the window
 * closes or when loading fails. The _isLoaded flag makes sure a repeated Loaded event does not
 * load the document a second time.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Xps.Packaging;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.PL.Models;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно просмотра документов
    /// </summary>
    public partial class DocumentViewerWindow : BaseDialogWindow
    {
        private Package? _package;
        private XpsDocument? _xpsDocument;
        private Uri? _packageUri;
        private bool _isLoaded;

        public DocumentViewerWindow()
        {
            InitializeComponent();
            RemoveHelpButton();

            Loaded += OnLoaded;
            Closed += OnClosed;
        }

        /// <summary>
        /// Открытие XPS из ресурсов
        /// </summary>
        private void OpenXpsFromFile()
        {
            try
            {
                // If the project service, project or data is missing, the type falls back to
                // COMMON, which maps to common.xps.
                MUNI_TYPE muni = HostApp
                    .GetSrv<IProjectService>()
                    ?.ActiveProject?.Data?.MuniType ?? MUNI_TYPE.COMMON;

                var uri = GetXpsByMuniType(muni);
                
                // A type that the switch does not map gives null, so the viewer stays empty and no
                // error is raised.
                if (uri == null)
                    return;

                var streamInfo = System.Windows.Application.GetResourceStream(uri);

                if (streamInfo?.Stream == null)
                    throw new FileNotFoundException($"Ресурс не найден: {uri}");

                // Копируем в память
                var memoryStream = new MemoryStream();

                // Only the resource stream is disposed here. The memory stream stays open because
                // the package reads from it for as long as the document is shown.
                using (streamInfo.Stream)
                {
                    streamInfo.Stream.CopyTo(memoryStream);
                }

                memoryStream.Position = 0;

                // The GUID in "N" format gives each window its own key, so two open viewers do not
                // collide in the process-wide PackageStore.
                _packageUri = new Uri(
                    $"memory://xps/{Guid.NewGuid():N}.xps",
                    UriKind.Absolute);

                _package = Package.Open(memoryStream);

                // The package must be registered before the XpsDocument is built, because the
                // document looks up its parts through PackageStore by this URI.
                PackageStore.AddPackage(_packageUri, _package);

                _xpsDocument = new XpsDocument(
                    _package,
                    CompressionOption.NotCompressed,
                    _packageUri.ToString());

                documentViewer.Document =
                    _xpsDocument.GetFixedDocumentSequence();
            }
            catch (Exception)
            {
                // Any failure releases whatever was opened up to that point and leaves the viewer
                // without a document.
                CleanupXpsResources();
            }
        }

        private void OnLoaded(object? sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;

            _isLoaded = true;
            OpenXpsFromFile();
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            CleanupXpsResources();
        }

        private static Uri? GetXpsByMuniType(MUNI_TYPE type)
        {
            string fileName = type switch
            {
                MUNI_TYPE.COMMON or
                MUNI_TYPE.COMMON_2 => "common.xps",
                MUNI_TYPE.JERUSALEM => "jerusalem.xps",
                MUNI_TYPE.TEL_AVIV => "telaviv.xps",
                _ => string.Empty
            };

            if (string.IsNullOrEmpty(fileName))
                return null;

            // ⚠️ ВАЖНО: НЕ Pack.Uri, а обычный Uri
            return new Uri(
                "pack://application:,,,/FENLARIA;component/SL/ui/docs/" + fileName,
                UriKind.Absolute);
        }

        /// <summary>
        /// Безопасная очистка
        /// </summary>
        private void CleanupXpsResources()
        {
            // Each release step has its own guard, so one failure does not skip the rest. The
            // order is document, then store entry, then package. Nulling the fields makes a second
            // call a no-op.
            try
            {
                _xpsDocument?.Close();
            }
            catch { }

            try
            {
                if (_packageUri != null)
                    PackageStore.RemovePackage(_packageUri);
            }
            catch { }

            try
            {
                _package?.Close();
            }
            catch { }

            _xpsDocument = null;
            _package = null;
            _packageUri = null;
        }
    }
}
