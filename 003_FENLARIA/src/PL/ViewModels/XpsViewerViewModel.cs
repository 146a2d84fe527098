using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Resources;
using System.Windows.Xps.Packaging;
using FENLARIA.SL;

namespace FENLARIA.PL.ViewModels
{
    /// <summary>
    /// ViewModel: Το document παραμένει ανοικτό για όλη τη διάρκεια του παραθύρου.
    /// Ταυτόχρονα, κατασκευάζουμε χάρτη NamedDestination (Link) → 1-based Page Index,
    /// ώστε να λειτουργεί το στυλ <see cref="Hyperlink.NavigateUri"/> "#LINK_NAME".
    /// </summary>
    public sealed partial class XpsViewerViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// παρέχει το IDocumentPaginatorSource που καταναλώνει το DocumentViewer.
        /// </summary>
        [ObservableProperty]
        private IDocumentPaginatorSource? _documentSequence;

        // Κράτα το XpsDocument ανοικτό — αποφεύγουμε το κλασικό "document is closed".
        private XpsDocument? _xpsDocument;

        // Προσωρινό, προαιρετικό αρχείο (όταν δεν φορτώνουμε από absolute path).
        private string? _tempXpsPath;

        // Κρατά content-root-relative πλήρεις διευθύνσεις NamedDestvalue → pageIndex (1-based).
        private readonly Dictionary<string, int> _linkTargets = new(StringComparer.Ordinal);

        /// <summary>
        /// Αριθμός σελίδας προορισμού.
        /// </summary>
        [ObservableProperty]
        private int _startPage = 1;

        /// <summary>
        /// Χάρτης: NamedDestination → 1-based index σελίδας (για την "Παράγραφος LINK").
        /// </summary>
        public IReadOnlyDictionary<string, int> LinkTargets => _linkTargets;

        /// <summary>
        /// Φόρτωση από pack Uri ή absolute path.
        /// </summary>
        public async Task LoadAsync(string packUri, string fileFallback)
        {
            // The embedded resource is tried before the file on disk. Any failure is logged and
            // rethrown unchanged to the caller.
            try
            {
                StreamResourceInfo? sri = System.Windows.Application.GetResourceStream(new Uri(packUri, UriKind.Absolute));
                // A null result falls through to the file path below.
                if (sri != null)
                {
                    // Only the fallback's file name is reused for the temp copy. For example,
                    // "C:\Help\Guide.xps" gives "Guide".
                    string logicalName = Path.GetFileNameWithoutExtension(fileFallback);
                    // Continuations may leave the UI thread, so OpenXpsDocumentAsync marshals to
                    // the dispatcher itself.
                    await CreateTempXpsFromStreamAsync(sri.Stream, logicalName).ConfigureAwait(false);
                    // The map is built and its archive closed before the XpsDocument opens the
                    // same file. The path is set here because the copy step assigns it on success.
                    await BuildLinkMapAsync(_tempXpsPath!).ConfigureAwait(false);
                    await OpenXpsDocumentAsync(_tempXpsPath!).ConfigureAwait(false);
                    LogSrv.Instance.Debug("XPS: Loaded from pack-Uri → " + _tempXpsPath);
                    return;
                }

                // absolute path fallback
                if (File.Exists(fileFallback))
                {
                    // A file on disk is used in place and is never deleted on cleanup.
                    await BuildLinkMapAsync(fileFallback).ConfigureAwait(false);
                    await OpenXpsDocumentAsync(fileFallback).ConfigureAwait(false);
                    LogSrv.Instance.Debug("XPS: Loaded from absolute path → " + fileFallback);
                    return;
                }

                // Reached only when the resource is missing and the file does not exist.
                throw new FileNotFoundException("Το αρχείο XPS δεν βρέθηκε ούτε ως pack-Uri ούτε ως absolute path.", fileFallback);
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"XPS: Load ERROR:\n{ex}");
                throw;
            }
        }

        /// <summary>
        /// Αντιγράφει το stream σε προσωρινό αρχείο.
        /// </summary>
        private async Task CreateTempXpsFromStreamAsync(Stream source, string logicalName)
        {
            // A blank name, such as one from an empty fallback, becomes "document".
            if (string.IsNullOrWhiteSpace(logicalName)) { logicalName = "document"; }
            // The "N" format adds 32 hex digits without hyphens, so each load gets its own file,
            // e.g. "Guide_<32 hex>.xps".
            string tempPath = Path.Combine(Path.GetTempPath(), $"{logicalName}_{Guid.NewGuid():N}.xps");

            using (var fs = File.Create(tempPath))
            {
                await source.CopyToAsync(fs).ConfigureAwait(false);
            }
            // The resource stream is no longer needed after the copy, and a failure to dispose it
            // is ignored.
            try { source.Dispose(); } catch { /* ignore */ }

            _tempXpsPath = tempPath;
        }

        /// <summary>
        /// Ανοίγει το XpsDocument ΚΡΑΤΩΝΤΑΣ το ανοικτό για σύμπασα τη διάρκεια του view.
        /// </summary>
        private async Task OpenXpsDocumentAsync(string absolutePath)
        {
            if (string.IsNullOrWhiteSpace(absolutePath))
            {
                throw new ArgumentException("Δεν δόθηκε πληρής διαδρομή XPS για άνοιγμα.", nameof(absolutePath));
            }

            // Requires a running WPF Application; without one, loading fails here.
            var dispatcher = System.Windows.Application.Current?.Dispatcher
                             ?? throw new InvalidOperationException("Dispatcher του Application είναι null.");

            // The document and its sequence are created on the UI thread, so the bound viewer can
            // use them and the property change is raised there.
            await dispatcher.InvokeAsync(() =>
            {
                // A repeated load replaces the earlier document, and a failing Close does not stop
                // the new one from opening.
                try
                {
                    // Κλείσε προηγούμενο, αν υπήρχε.
                    _xpsDocument?.Close();
                }
                catch { /* nop */ }

                _xpsDocument = new XpsDocument(absolutePath, FileAccess.Read);

                // Το Document παραμένει ανοικτό μέχρι Dispose.
                DocumentSequence = _xpsDocument.GetFixedDocumentSequence();
            });
        }

        /// <summary>
        /// Διαβάζει FixedDocumentSequence (.fdseq), τα FixedDocument (.fdoc) και χτίζει
        /// χάρτη linkTargetName → pageIndex (1-based). Με αυτό τα NavigateUri="#NAME" δουλεύουν.
        /// </summary>
        private Task BuildLinkMapAsync(string xpsPath)
        {
            // Runs on the thread pool so parsing the package does not block the UI thread.
            return Task.Run(() =>
            {
                try
                {
                    // Cleared first so a reload never mixes in targets from an earlier document.
                    _linkTargets.Clear();

                    // An XPS package is a ZIP archive, so its parts are read directly as entries.
                    using (var archive = ZipFile.OpenRead(xpsPath))
                    {
                        // 1) .fdseq
                        var fdseqEntry = archive.GetEntry("FixedDocumentSequence.fdseq")
                                         ?? throw new FileFormatException("Πακέτο XPS δεν περιέχει FixedDocumentSequence.fdseq");

                        using var seqStream = fdseqEntry.Open();
                        var seqDoc = XDocument.Load(seqStream);
                        XNamespace seqNs = "http://schemas.microsoft.com/xps/2005/06";

                        // το <DocumentReference Source="/Documents/1/FixedDocument.fdoc" />
                        string? docSource = seqDoc.Root?
                            .Elements(seqNs + "DocumentReference")
                            .FirstOrDefault(e => e.Attribute("Source") != null)?
                            .Attribute("Source")?.Value;

                        if (docSource == null)
                        {
                            throw new FileFormatException("Στο FixedDocumentSequence.fdseq δεν βρέθηκε DocumentReference.");
                        }

                        // Μορφή Source τείνει να είναι διαδρομή σε μορφή πακέτου (ξεκινά με '/'). Μετατρέπουμε απόλυτη διαδρομή πακέτου (π.χ. "/Documents/1/FixedDocument.fdoc").
                        string fdocEntryName = docSource.TrimStart('/');

                        // 2) .fdoc
                        var fdocEntry = archive.GetEntry(fdocEntryName)
                                        ?? archive.GetEntry(docSource) // fallback αν περιέχει αρχικό '/'
                                        ?? throw new FileFormatException($"Πακέτο XPS δεν περιέχει FixedDocument: {fdocEntryName}");

                        using var fdocStream = fdocEntry.Open();
                        var fdoc = XDocument.Load(fdocStream);
                        XNamespace fdocNs = "http://schemas.microsoft.com/xps/2005/06";
                        // Incremented before use, so the first page maps to 1, and pages without
                        // links still count.
                        int pageIndex = 0;
                        // Named targets are declared per page in the .fdoc:
                        // <PageContent><PageContent.LinkTargets><LinkTarget Name="..."/>
                        foreach (var pageContent in fdoc.Root!.Elements(fdocNs + "PageContent"))
                        {
                            pageIndex++;
                            foreach (var target in pageContent.Elements(fdocNs + "PageContent.LinkTargets").Elements(fdocNs + "LinkTarget"))
                            {
                                string? linkName = (string?)target.Attribute("Name");
                                // Blank names are skipped. Lookups are ordinal, so names differing
                                // only in case are separate targets.
                                if (!string.IsNullOrWhiteSpace(linkName) && !_linkTargets.ContainsKey(linkName))
                                {
                                    // Σε πολλαπλούς ορισμούς ίδιου name → κρατούμε τον πρώτο.
                                    _linkTargets.Add(linkName, pageIndex);
                                }
                            }
                        }

                        LogSrv.Instance.Debug($"XPS: LinkMap ready. Entries={_linkTargets.Count}");
                    }
                }
                catch (Exception ex)
                {
                    // A failure leaves the map empty rather than partial and is not rethrown, so
                    // the document still opens without named links.
                    LogSrv.Instance.Warn($"XPS: BuildLinkMap failed ... special links may not work.\n{ex}");
                    _linkTargets.Clear();
                }
            });
        }

        /// <summary>
        /// Καθαρίζει πόρους. Το XpsDocument κλείνει ΜΟΝΟ στο τέλος.
        /// </summary>
        public void Dispose()
        {
            // Dispose never throws; errors are only logged.
            try
            {
                var dispatcher = System.Windows.Application.Current?.Dispatcher;
                // Cleanup must run on the UI thread where the document was opened, and Invoke
                // blocks until it finishes. Without a dispatcher, it runs on the calling thread.
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    dispatcher.Invoke(CleanupOnDispatcher);
                }
                else
                {
                    CleanupOnDispatcher();
                }
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"XPS: DISPOSE ERROR:\n{ex}");
            }
        }

        private void CleanupOnDispatcher()
        {
            try
            {
                // Τα IDocumentPaginatorSource δεν έχουν Dispose.
                DocumentSequence = null;

                // Closed only after the binding is cleared, so the viewer no longer refers to the
                // document.
                _xpsDocument?.Close();
                _xpsDocument = null;

                // Only a temp copy made from an embedded resource is deleted.
                if (_tempXpsPath != null)
                {
                    try
                    {
                        // The open document holds the file, so it is closed first. A failed delete
                        // leaves the copy in the temp folder.
                        File.Delete(_tempXpsPath);
                    }
                    catch { /* ignoré */ }

                    // Fields are nulled so a second Dispose does nothing further.
                    _tempXpsPath = null;
                }
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"XPS: CLEANUP ERROR:\n{ex}");
            }
        }
    }
}
