/*
 * Runs the desktop main window. Its tab handlers read the editor controls, pass the current writer
 * document, workbook, presentation or note to the matching engine, and then write the results back
 * into the controls and the status bar. Four fields hold the current item of each module. Each is
 * replaced when the user starts a new one, opens a file or picks a listed note, so handlers always
 * act on whatever was loaded last. Notes and the recent-documents list come from two stores opened
 * in the constructor under the user's local application data folder. Writer, Calc, Presentation
 * and PDF work on files chosen through the standard open and save dialogs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using Solneza.Office.Core;
using Solneza.Office.Shared;

namespace Solneza.Office.Desktop
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Instance store used to save and search notes; PDF export of a note goes through a static
        /// method instead.
        /// </summary>
        private readonly NotesEngine _notesEngine;
        /// <summary>
        /// Every open and save from Writer, Calc and Presentation is recorded here, and the
        /// documents tab lists what it returns.
        /// </summary>
        private readonly DocumentManagerEngine _docManager;

        /// <summary>
        /// Starting with an empty document means every Writer handler has a target before anything
        /// is opened; New and Open replace it.
        /// </summary>
        private WriterDocument _writerDoc = WriterEngine.CreateNew("Nouveau document");
        /// <summary>
        /// Same pattern for Calc: New, Open and template selection replace this workbook, and
        /// handlers work only on its first sheet.
        /// </summary>
        private CalcWorkbook _calcWb = CalcEngine.CreateNew("Classeur1");
        /// <summary>
        /// Replaced only by opening a file; adding, duplicating and editing slides all change this
        /// one project in place.
        /// </summary>
        private PresentationProject _presProj = PresentationEngine.CreateNew("Présentation1");
        /// <summary>
        /// Not persisted until NotesSave runs; selecting a listed note replaces this reference with
        /// the listed object itself.
        /// </summary>
        private NoteItem _currentNote = new() { Title = "Nouvelle note" };

        public MainWindow()
        {
            // Must run first, because the combo boxes and lists used below exist only once the
            // XAML has been loaded.
            InitializeComponent();
            // Both databases sit side by side in one folder, for example notes.db and documents.db
            // under the same app folder.
            string appData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolnezaOfficeStudio");
            _notesEngine = new NotesEngine(System.IO.Path.Combine(appData, "notes.db"));
            _docManager = new DocumentManagerEngine(System.IO.Path.Combine(appData, "documents.db"));

            // The combo boxes show only the template names; the selection handlers look each name
            // up again in a fresh dictionary.
            CmbWriterTemplates.ItemsSource = WriterEngine.GetProfessionalTemplates().Keys;
            CmbCalcTemplates.ItemsSource = CalcEngine.GetTemplates().Keys;
            // Fill the slide, note and document lists from the initial state, using an empty query
            // for notes and documents.
            RefreshSlidesList();
            RefreshNotesList();
            RefreshDocsList();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var workArea = SystemParameters.WorkArea;
            // A work area with no size would leave nothing to fit the window into, so loading
            // stops with an exception instead.
            if (workArea.Width <= 0 || workArea.Height <= 0)
            {
                throw new InvalidOperationException("Impossible de déterminer la zone de travail de l’écran.");
            }

            // Every size is capped at the work area. On a 1366×728 work area this gives Width 1160
            // and Height 728, so the window never exceeds the screen.
            MinWidth = Math.Min(800, workArea.Width);
            MinHeight = Math.Min(540, workArea.Height);
            Width = Math.Min(1160, workArea.Width);
            Height = Math.Min(760, workArea.Height);
            // Centers the window in the work area. With the 1366×728 example, Left is the area's
            // left edge plus (1366 − 1160) / 2 = 103, and Top equals the area's top edge.
            Left = workArea.Left + ((workArea.Width - Width) / 2);
            Top = workArea.Top + ((workArea.Height - Height) / 2);
        }

        private void Nav_Click(object sender, RoutedEventArgs e)
        {
            // Each navigation button carries its tab index as text in Tag, so a Tag of "2" selects
            // the third tab. A missing or non-numeric Tag is ignored.
            if (sender is Button b && int.TryParse(b.Tag?.ToString(), out int idx))
            {
                MainTabs.SelectedIndex = idx;
            }
        }

        /// <summary>
        /// Starts true, so the first click switches to the light colors.
        /// </summary>
        private bool _isDark = true;
        /// <summary>
        /// Swaps brushes by resource key on the window. Replacing an entry only affects elements
        /// that resolve that key dynamically.
        /// </summary>
        private void ToggleTheme_Click(object sender, RoutedEventArgs e)
        {
            _isDark = !_isDark;
            // The two themes mirror each other: the dark-theme background color becomes the
            // light-theme text color, and the reverse.
            this.Background = _isDark ? new SolidColorBrush(Color.FromRgb(13, 21, 38)) : new SolidColorBrush(Color.FromRgb(241, 245, 249));
            var text = new SolidColorBrush(_isDark ? Color.FromRgb(241, 245, 249) : Color.FromRgb(13, 21, 38));
            this.Resources["MainTextBrush"] = text;
            this.Resources["ModuleCardTitleBrush"] = text;
            this.Foreground = text;
            this.Resources["DashboardSubtitleBrush"] = new SolidColorBrush(_isDark ? Color.FromRgb(148, 163, 184) : Color.FromRgb(71, 85, 105));
            this.Resources["ScrollBarTrackBrush"] = new SolidColorBrush(_isDark ? Color.FromRgb(22, 34, 56) : Color.FromRgb(226, 232, 240));
            this.Resources["ScrollBarThumbBrush"] = new SolidColorBrush(_isDark ? Color.FromRgb(212, 175, 55) : Color.FromRgb(184, 138, 27));
            this.Resources["ScrollBarThumbHoverBrush"] = new SolidColorBrush(_isDark ? Color.FromRgb(240, 207, 104) : Color.FromRgb(212, 175, 55));
            TxtStatus.Text = _isDark ? "Thème sombre activé" : "Thème clair activé";
        }

        private void ToggleLanguage_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between exactly two languages; only the status text is re-translated here.
            LocalizationService.CurrentLanguage = LocalizationService.CurrentLanguage == AppLanguage.Fr ? AppLanguage.En : AppLanguage.Fr;
            TxtStatus.Text = LocalizationService.Translate("Ready");
        }

        private void ShowAbout_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "SOLNEZA OFFICE STUDIO V1.0.1\n" +
                "Éditeur : SOLNEZA\n" +
                "Auteur : L. DURAND\n" +
                "Plateforme : NOVAPPS\n" +
                "Android ID : com.solneza.officestudio\n\n" +
                "© 2026 SOLNEZA & L. DURAND — Tous droits réservés pour les composants propriétaires.\n" +
                "Les composants tiers conservent leurs licences respectives.",
                "À propos — SOLNEZA OFFICE STUDIO",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // ── WRITER ──────────────────────────────────────────────────────────
        private void WriterNew_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the editor raises TextChanged, which copies the empty text into the new
            // document and resets the counts.
            _writerDoc = WriterEngine.CreateNew("Nouveau document");
            TxtWriterEditor.Text = string.Empty;
            TxtStatus.Text = "Nouveau document Writer";
        }

        private void WriterOpen_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "Documents|*.docx;*.odt;*.rtf;*.txt" };
            if (d.ShowDialog() == true)
            {
                // Filling the editor from the opened document raises TextChanged, so the word and
                // character counts update without a separate call.
                _writerDoc = WriterEngine.Open(d.FileName);
                TxtWriterEditor.Text = _writerDoc.FullText;
                // The same RecordOpen call is used after saving, so saved files also appear in the
                // documents list under their module.
                _docManager.RecordOpen(d.FileName, "Writer");
                TxtStatus.Text = "Ouvert : " + d.FileName;
            }
        }

        private void WriterSave_Click(object sender, RoutedEventArgs e)
        {
            // Save receives only the document and a path, so the format picked in the filter can
            // reach it only through the file name's extension.
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "Document Word (*.docx)|*.docx|Texte (*.txt)|*.txt|ODT (*.odt)|*.odt", FileName = _writerDoc.Title };
            if (d.ShowDialog() == true)
            {
                // Copy the editor text only after the dialog is confirmed, so the saved file
                // matches what is on screen.
                _writerDoc.FullText = TxtWriterEditor.Text;
                WriterEngine.Save(_writerDoc, d.FileName);
                _docManager.RecordOpen(d.FileName, "Writer");
                TxtStatus.Text = "Enregistré : " + d.FileName;
            }
        }

        private void WriterExportPdf_Click(object sender, RoutedEventArgs e)
        {
            // The suggested name is the document title plus ".pdf"; export does not change the
            // Writer file name or its recorded entry.
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = _writerDoc.Title + ".pdf" };
            if (d.ShowDialog() == true)
            {
                _writerDoc.FullText = TxtWriterEditor.Text;
                WriterEngine.ExportPdf(_writerDoc, d.FileName);
                TxtStatus.Text = "PDF exporté : " + d.FileName;
            }
        }

        private void WriterTemplate_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Both tests must pass: something must be selected, and the name must still exist in
            // the freshly built template dictionary.
            if (CmbWriterTemplates.SelectedItem is string name && WriterEngine.GetProfessionalTemplates().TryGetValue(name, out var content))
            {
                // Replaces the editor text, and through TextChanged the document text, without
                // asking. Setting the title makes Save suggest the template name as the file name.
                TxtWriterEditor.Text = content;
                _writerDoc.Title = name;
            }
        }

        private void WriterReplace_Click(object sender, RoutedEventArgs e)
        {
            // Sync first so replacements run on what the user sees, then write the result back so
            // the editor shows the changed text.
            _writerDoc.FullText = TxtWriterEditor.Text;
            int count = WriterEngine.FindAndReplace(_writerDoc, TxtWriterFind.Text, TxtWriterReplace.Text, true);
            TxtWriterEditor.Text = _writerDoc.FullText;
            TxtStatus.Text = $"{count} remplacement(s) effectué(s).";
        }

        private void WriterEditor_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Runs on every edit, keeping FullText in step with the editor so the counts below
            // come from the document model.
            _writerDoc.FullText = TxtWriterEditor.Text;
            TxtWriterStats.Text = $"Mots : {_writerDoc.WordCount} | Caractères : {_writerDoc.CharacterCount}";
        }

        // ── CALC ────────────────────────────────────────────────────────────
        private void CalcNew_Click(object sender, RoutedEventArgs e)
        {
            _calcWb = CalcEngine.CreateNew("Classeur1");
            // The refresh also recalculates, so the empty grid comes from the new workbook.
            RefreshCalcGrid();
        }

        private void CalcOpen_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "Classeur Excel (*.xlsx)|*.xlsx" };
            if (d.ShowDialog() == true)
            {
                // The opened workbook replaces the current one completely; the grid shows only its
                // first sheet.
                _calcWb = CalcEngine.OpenXlsx(d.FileName);
                RefreshCalcGrid();
                _docManager.RecordOpen(d.FileName, "Calc");
            }
        }

        private void CalcSave_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "Classeur Excel (*.xlsx)|*.xlsx", FileName = _calcWb.Title };
            if (d.ShowDialog() == true)
            {
                // Saves all sheets, whereas the CSV export below writes only the first sheet.
                CalcEngine.SaveXlsx(_calcWb, d.FileName);
                _docManager.RecordOpen(d.FileName, "Calc");
                TxtStatus.Text = "Enregistré : " + d.FileName;
            }
        }

        private void CalcExportCsv_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = _calcWb.Title + ".csv" };
            if (d.ShowDialog() == true)
            {
                CalcEngine.ExportCsv(_calcWb.Sheets[0], d.FileName);
                TxtStatus.Text = "CSV exporté : " + d.FileName;
            }
        }

        private void CalcExportPdf_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = _calcWb.Title + ".pdf" };
            if (d.ShowDialog() == true)
            {
                CalcEngine.ExportPdf(_calcWb, d.FileName);
                TxtStatus.Text = "PDF exporté : " + d.FileName;
            }
        }

        /// <summary>
        /// Nothing is recalculated apart from the refresh, which runs Recalculate before rebuilding
        /// the list.
        /// </summary>
        private void CalcRecalc_Click(object sender, RoutedEventArgs e) => RefreshCalcGrid();

        private void CalcApplyCell_Click(object sender, RoutedEventArgs e)
        {
            // The address and the raw text go straight to the first sheet. The refresh then
            // recomputes, so dependent cells show updated values.
            _calcWb.Sheets[0].SetCell(TxtCalcAddr.Text, TxtCalcFormula.Text);
            RefreshCalcGrid();
        }

        private void CalcTemplate_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Each template is an action that fills a new workbook named after the template; it is
            // applied only after the workbook has been created.
            if (CmbCalcTemplates.SelectedItem is string name && CalcEngine.GetTemplates().TryGetValue(name, out var action))
            {
                _calcWb = CalcEngine.CreateNew(name);
                action(_calcWb);
                RefreshCalcGrid();
            }
        }

        private void RefreshCalcGrid()
        {
            // Recalculate before reading, so each listed value matches the current raw cells.
            CalcEngine.Recalculate(_calcWb);
            var sheet = _calcWb.Sheets[0];
            // Lists every stored cell of the first sheet sorted by address as a string, so "A10"
            // comes before "A2". Each row carries Addr, Formula and Value for the bindings.
            LvCalcCells.ItemsSource = sheet.RawCells.Keys
                .OrderBy(k => k)
                .Select(k => new { Addr = k, Formula = sheet.GetRaw(k), Value = sheet.GetComputed(k) })
                .ToList();
        }

        // ── PRESENTATION ────────────────────────────────────────────────────
        private void PresAddSlide_Click(object sender, RoutedEventArgs e)
        {
            // Adds a slide with an empty body, then rebuilds the list so its numbering includes
            // the new slide.
            PresentationEngine.AddSlide(_presProj, "Nouvelle diapositive", "");
            RefreshSlidesList();
        }

        private void PresDupSlide_Click(object sender, RoutedEventArgs e)
        {
            // Passes the selected index as it is. Rebuilding the list afterwards replaces
            // ItemsSource, which clears the selection.
            PresentationEngine.DuplicateSlide(_presProj, LbSlides.SelectedIndex);
            RefreshSlidesList();
        }

        private void PresOpen_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "Présentation (*.pptx)|*.pptx" };
            if (d.ShowDialog() == true)
            {
                // Opening replaces the whole project; the slide editor fields keep their old text
                // until a slide is selected.
                _presProj = PresentationEngine.OpenPptx(d.FileName);
                RefreshSlidesList();
                _docManager.RecordOpen(d.FileName, "Presentation");
            }
        }

        private void PresSave_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "Présentation (*.pptx)|*.pptx", FileName = _presProj.Title };
            if (d.ShowDialog() == true)
            {
                PresentationEngine.SavePptx(_presProj, d.FileName);
                _docManager.RecordOpen(d.FileName, "Presentation");
            }
        }

        private void PresExportPdf_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = _presProj.Title + ".pdf" };
            if (d.ShowDialog() == true)
            {
                // Only this PDF export leaves the status bar unchanged.
                PresentationEngine.ExportPdf(_presProj, d.FileName);
            }
        }

        private void PresSlide_Selected(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which happens after every list
            // rebuild. The bounds check then skips filling the fields.
            if (LbSlides.SelectedIndex >= 0 && LbSlides.SelectedIndex < _presProj.Slides.Count)
            {
                var s = _presProj.Slides[LbSlides.SelectedIndex];
                TxtSlideTitle.Text = s.Title;
                TxtSlideBody.Text = s.Body;
                TxtSlideNotes.Text = s.Notes;
            }
        }

        private void PresUpdateSlide_Click(object sender, RoutedEventArgs e)
        {
            // The list's position and the index into Slides are the same number, which is why the
            // selected index can address the slide directly.
            int idx = LbSlides.SelectedIndex;
            if (idx >= 0 && idx < _presProj.Slides.Count)
            {
                _presProj.Slides[idx].Title = TxtSlideTitle.Text;
                _presProj.Slides[idx].Body = TxtSlideBody.Text;
                _presProj.Slides[idx].Notes = TxtSlideNotes.Text;
                // Rebuild so the list shows the new title; this clears the selection, so a further
                // update needs the slide to be picked again.
                RefreshSlidesList();
            }
        }

        private void RefreshSlidesList()
        {
            // Labels count from 1 ("1. Title") while the list position stays 0-based, keeping
            // positions aligned with Slides.
            LbSlides.ItemsSource = _presProj.Slides.Select((s, i) => $"{i + 1}. {s.Title}").ToList();
        }

        // ── PDF ─────────────────────────────────────────────────────────────
        private void PdfMerge_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "PDF (*.pdf)|*.pdf", Multiselect = true };
            // Merging needs at least two files; choosing fewer simply does nothing.
            if (d.ShowDialog() == true && d.FileNames.Length >= 2)
            {
                var save = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = "Fusion.pdf" };
                if (save.ShowDialog() == true)
                {
                    PdfEngine.Merge(d.FileNames, save.FileName);
                    TxtPdfInfo.Text = "Fusionné : " + save.FileName;
                }
            }
        }

        private void PdfSplit_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "PDF (*.pdf)|*.pdf" };
            if (d.ShowDialog() == true)
            {
                // The pages go into a folder beside the source, so C:\docs\report.pdf yields
                // C:\docs\Split_report. The message reports the count from the returned list.
                string outDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(d.FileName), "Split_" + System.IO.Path.GetFileNameWithoutExtension(d.FileName));
                var files = PdfEngine.Split(d.FileName, outDir);
                TxtPdfInfo.Text = $"{files.Count} page(s) extraites dans {outDir}";
            }
        }

        private void PdfRotate_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "PDF (*.pdf)|*.pdf" };
            if (d.ShowDialog() == true)
            {
                var save = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = "Rotated.pdf" };
                if (save.ShowDialog() == true)
                {
                    // Every page is turned by the fixed 90-degree angle; the user cannot choose
                    // another angle here.
                    PdfEngine.RotateAllPages(d.FileName, save.FileName, 90);
                    TxtPdfInfo.Text = "Pivoté : " + save.FileName;
                }
            }
        }

        private void PdfWatermark_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "PDF (*.pdf)|*.pdf" };
            if (d.ShowDialog() == true)
            {
                var save = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = "Watermark.pdf" };
                if (save.ShowDialog() == true)
                {
                    // The watermark text is fixed in code and cannot be changed from the
                    // interface.
                    PdfEngine.AddWatermark(d.FileName, save.FileName, "SOLNEZA OFFICE STUDIO");
                    TxtPdfInfo.Text = "Filigrane ajouté : " + save.FileName;
                }
            }
        }

        private void PdfFromImages_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg", Multiselect = true };
            // One image is enough, unlike merging, which needs two PDFs.
            if (d.ShowDialog() == true && d.FileNames.Length > 0)
            {
                var save = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = "Images.pdf" };
                if (save.ShowDialog() == true)
                {
                    PdfEngine.ImagesToPdf(d.FileNames, save.FileName);
                    TxtPdfInfo.Text = "PDF créé : " + save.FileName;
                }
            }
        }

        // ── NOTES ───────────────────────────────────────────────────────────
        private void NotesSearch_Click(object sender, RoutedEventArgs e) => RefreshNotesList(TxtNoteSearch.Text);

        private void NotesNew_Click(object sender, RoutedEventArgs e)
        {
            // A new note exists only in memory until NotesSave stores it.
            _currentNote = new NoteItem { Title = "Nouvelle note" };
            TxtNoteTitle.Text = _currentNote.Title;
            TxtNoteContent.Text = "";
        }

        private void NotesSave_Click(object sender, RoutedEventArgs e)
        {
            // Copy the editor fields into the note object before saving; they reach the note at no
            // other point.
            _currentNote.Title = TxtNoteTitle.Text;
            _currentNote.Content = TxtNoteContent.Text;
            _notesEngine.SaveNote(_currentNote);
            // Refreshes with an empty query instead of the search box text, so any active search
            // filter is dropped after saving.
            RefreshNotesList();
        }

        private void NotesExportPdf_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = _currentNote.Title + ".pdf" };
            if (d.ShowDialog() == true)
            {
                // Exports the note's own Title and Content. These take the editor text only in
                // NotesSave, so unsaved edits are not included.
                NotesEngine.ExportToPdf(_currentNote, d.FileName);
            }
        }

        private void Notes_Selected(object sender, SelectionChangedEventArgs e)
        {
            // Listed items are NoteItem objects. When a rebuild clears the selection the item is
            // null, the pattern fails, and the current note stays.
            if (LbNotes.SelectedItem is NoteItem n)
            {
                _currentNote = n;
                TxtNoteTitle.Text = n.Title;
                TxtNoteContent.Text = n.Content;
            }
        }

        private void RefreshNotesList(string q = "")
        {
            // Items are NoteItem objects, so each entry shows its Title.
            LbNotes.DisplayMemberPath = "Title";
            // The query is passed as it is. The second argument stays false here and in the
            // documents list, as with the same search pattern there.
            LbNotes.ItemsSource = _notesEngine.Search(q, false);
        }

        // ── DOCS ────────────────────────────────────────────────────────────
        private void DocRefresh_Click(object sender, RoutedEventArgs e) => RefreshDocsList(TxtDocSearch.Text);

        private void RefreshDocsList(string q = "")
        {
            // Items are DocumentRecord objects, so the list shows their FileName.
            LvDocs.DisplayMemberPath = "FileName";
            LvDocs.ItemsSource = _docManager.GetDocuments(q, false);
        }
    }
}
