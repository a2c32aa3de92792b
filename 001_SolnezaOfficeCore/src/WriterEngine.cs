/*
 * Keeps a document as a list of paragraph strings and moves it between files, PDF and text edits.
 * Open chooses a reader by extension. DOCX is read paragraph by paragraph. TXT and RTF are read as
 * raw UTF-8 text. ODT and DOC are first converted to DOCX in a temporary folder and then go back
 * through the DOCX branch. Save mirrors this, producing ODT from a temporary DOCX. Only paragraph
 * text crosses these paths: DOCX paragraphs are reduced to their InnerText on read and written
 * back as single plain runs.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solneza.Office.Shared;

namespace Solneza.Office.Core;

public class WriterDocument
{
    public string Title { get; set; } = "Sans titre";
    public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// Starts with one empty paragraph, so a blank document still has a line to edit, save and
    /// draw.
    /// </summary>
    public List<string> Paragraphs { get; set; } = new() { "" };
    public string FontFamily { get; set; } = "Calibri";
    public double FontSize { get; set; } = 12;
    public bool IsLandscape { get; set; } = false;
    public string HeaderText { get; set; } = "";
    public string FooterText { get; set; } = "© 2026 SOLNEZA & DUPONT.J — Tous droits réservés pour les composants propriétaires.";

    public string FullText
    {
        get => string.Join(Environment.NewLine, Paragraphs);
        // Turns CRLF into LF and then splits on LF, so "a\r\nb\n" becomes ["a", "b", ""]. A lone
        // CR stays inside the paragraph text. Null gives a single empty paragraph.
        set => Paragraphs = (value ?? string.Empty).Replace("\r\n", "\n").Split('\n').ToList();
    }

    /// <summary>
    /// Recomputed from FullText on every read by splitting on spaces, tabs, CR and LF and dropping
    /// empty pieces. "  a\tb " counts 2.
    /// </summary>
    public int WordCount => string.IsNullOrWhiteSpace(FullText) ? 0 :
        FullText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;

    /// <summary>
    /// Counts the joined newline separators too. Paragraphs "ab" and "c" give 5 where
    /// Environment.NewLine is CRLF, and 4 where it is LF.
    /// </summary>
    public int CharacterCount => FullText.Length;
}

public static class WriterEngine
{
    public static WriterDocument CreateNew(string title = "Nouveau document")
    {
        return new WriterDocument { Title = title, Paragraphs = new() { "" } };
    }

    public static WriterDocument Open(string path)
    {
        // Runs before any extension check, so every path is size-checked, including ones that end
        // in the NotSupportedException.
        SecurityGuard.ValidateFileSize(path);
        var ext = Path.GetExtension(path).ToLowerInvariant();
        if (ext == ".docx")
        {
            // The archive check runs before the OpenXML SDK parses the package.
            SecurityGuard.ValidateZipArchiveSafety(path);
            using (var doc = WordprocessingDocument.Open(path, false))
            {
                var body = doc.MainDocumentPart?.Document.Body;
                // Takes only paragraphs that are direct children of the body, so paragraphs nested
                // in tables are not read. InnerText joins all text inside a paragraph.
                var paragraphs = body?.Elements<Paragraph>().Select(p => p.InnerText).ToList() ?? new List<string>();
                return new WriterDocument
                {
                    Title = Path.GetFileNameWithoutExtension(path),
                    FilePath = path,
                    Paragraphs = paragraphs.Count > 0 ? paragraphs : new() { "" }
                };
            }
        }
        else if (ext == ".txt" || ext == ".rtf")
        {
            // RTF is read as plain text, so any RTF control words stay in the paragraph strings.
            var text = File.ReadAllText(path, System.Text.Encoding.UTF8);
            return new WriterDocument
            {
                Title = Path.GetFileNameWithoutExtension(path),
                FilePath = path,
                FullText = text
            };
        }
        else if (ext == ".odt" || ext == ".doc")
        {
            // Conversion via LibreOffice
            var tempDir = Path.Combine(Path.GetTempPath(), "SolnezaOffice", Guid.NewGuid().ToString("N"));
            try
            {
                // Each call gets a unique folder. The recursive Open reads the converted file
                // through the DOCX branch, which runs the size and archive checks again.
                var converted = LibreOfficeBridge.ConvertTo(path, tempDir, "docx");
                var docInfo = Open(converted);
                docInfo.FilePath = path; // Restaurer le chemin original
                docInfo.Title = Path.GetFileNameWithoutExtension(path);
                return docInfo;
            }
            finally
            {
                // The paragraphs are in memory by now, so the converted copy goes.
                if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
            }
        }
        // Reached for every other extension, including a path with no extension.
        throw new NotSupportedException("Format non pris en charge : " + ext);
    }

    public static void Save(WriterDocument doc, string path)
    {
        var ext = Path.GetExtension(path).ToLowerInvariant();
        if (ext == ".docx")
        {
            using (var wordDoc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var mainPart = wordDoc.AddMainDocumentPart();
                mainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document();
                var body = mainPart.Document.AppendChild(new Body());

                // Each paragraph becomes one Wordprocessing paragraph holding one run of plain
                // text. Null entries are written as empty paragraphs.
                foreach (var line in doc.Paragraphs)
                {
                    var para = body.AppendChild(new Paragraph());
                    var run = para.AppendChild(new Run());
                    run.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Text(line ?? string.Empty));
                }
                mainPart.Document.Save();
                // FilePath changes only after the package has been saved without an exception.
                doc.FilePath = path;
            }
        }
        else if (ext == ".txt" || ext == ".rtf")
        {
            // TXT and RTF are written the same way, as plain UTF-8 text with no RTF markup.
            File.WriteAllText(path, doc.FullText, System.Text.Encoding.UTF8);
            doc.FilePath = path;
        }
        else if (ext == ".odt")
        {
            // Sauvegarde native impossible sans libs lourdes: on sauvegarde en DOCX puis conversion ODT
            var tempDocx = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            // The temporary DOCX is written to the temp root and removed once converted, or once
            // the conversion fails. The converter output lands in the target directory and is
            // moved onto path when its name differs, replacing any existing file.
            Save(doc, tempDocx);
            // When GetDirectoryName returns null, the current directory is used as the conversion
            // target.
            var outputDir = Path.GetDirectoryName(path) ?? ".";
            string converted;
            try { converted = LibreOfficeBridge.ConvertTo(tempDocx, outputDir, "odt"); }
            finally { File.Delete(tempDocx); }
            // Compared case-insensitively, so converter output that differs from path only in
            // letter case is not moved.
            if (!string.Equals(converted, path, StringComparison.OrdinalIgnoreCase))
                File.Move(converted, path, overwrite: true);
            // Resets FilePath, which the recursive Save set to the temporary DOCX path.
            doc.FilePath = path;
        }
        else
        {
            throw new NotSupportedException("Format d'enregistrement non pris en charge : " + ext);
        }
    }

    public static void ExportPdf(WriterDocument doc, string pdfPath)
    {
        using (PdfDocument outputDocument = new PdfDocument())
        {
            outputDocument.Info.Title = doc.Title;
            outputDocument.Info.Author = "DUPONT.J";
            outputDocument.Info.Creator = "SOLNEZA OFFICE STUDIO V1.0.0";

            PdfPage page = outputDocument.AddPage();
            page.Size = PdfSharpCore.PageSize.A4;
            if (doc.IsLandscape) page.Orientation = PdfSharpCore.PageOrientation.Landscape;

            XGraphics gfx = XGraphics.FromPdfPage(page);
            // Sizes of zero or below fall back to 11 points.
            XFont font = new XFont("Arial", doc.FontSize > 0 ? doc.FontSize : 11, XFontStyle.Regular);
            XFont footerFont = new XFont("Arial", 8, XFontStyle.Italic);

            // The body starts at 50 points, below the header box that spans 20 to 40.
            double yPos = 50;

            // Header
            if (!string.IsNullOrWhiteSpace(doc.HeaderText))
            {
                gfx.DrawString(doc.HeaderText, footerFont, XBrushes.Gray,
                    new XRect(40, 20, page.Width - 80, 20), XStringFormats.TopLeft);
            }

            foreach (var line in doc.Paragraphs)
            {
                // The check runs before each line is drawn. On portrait A4 (842 points high), the
                // break happens when yPos exceeds 782. Lines sit at 50, 68, … 770, so a page holds
                // 41 paragraphs.
                if (yPos > page.Height - 60)
                {
                    // The mandatory footer goes on every page, so the page left behind gets it too.
                    gfx.DrawString(doc.FooterText, footerFont, XBrushes.Gray,
                        new XRect(40, page.Height - 30, page.Width - 80, 20), XStringFormats.BottomLeft);
                    // New pages get no header. Only the first page, drawn before the loop, has
                    // one.
                    page = outputDocument.AddPage();
                    page.Size = PdfSharpCore.PageSize.A4;
                    if (doc.IsLandscape) page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                    gfx = XGraphics.FromPdfPage(page);
                    yPos = 50;
                }
                // Each paragraph gets exactly one 18-point step. DrawString does not wrap text, so
                // text wider than the box is not carried onto further lines.
                gfx.DrawString(line ?? string.Empty, font, XBrushes.Black,
                    new XRect(40, yPos, page.Width - 80, 20), XStringFormats.TopLeft);
                yPos += 18;
            }

            // Footer copyright obligatoire
            gfx.DrawString(doc.FooterText, footerFont, XBrushes.Gray,
                new XRect(40, page.Height - 30, page.Width - 80, 20), XStringFormats.BottomLeft);

            outputDocument.Save(pdfPath);
        }
    }

    public static int FindAndReplace(WriterDocument doc, string find, string replace, bool ignoreCase = true)
    {
        // An empty search string would match at every position, so it returns zero without
        // changing anything.
        if (string.IsNullOrEmpty(find)) return 0;
        int count = 0;
        var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        for (int i = 0; i < doc.Paragraphs.Count; i++)
        {
            var line = doc.Paragraphs[i];
            int index = line.IndexOf(find, comparison);
            while (index >= 0)
            {
                line = line.Remove(index, find.Length).Insert(index, replace);
                count++;
                // Searching resumes after the inserted text, so a replacement that contains the
                // search string cannot loop. For example, find "a" and replace "aa" on "a" gives
                // "aa" with a count of 1.
                index = line.IndexOf(find, index + replace.Length, comparison);
            }
            doc.Paragraphs[i] = line;
        }
        // The total counts replacements across all paragraphs.
        return count;
    }

    public static Dictionary<string, string> GetProfessionalTemplates()
    {
        // Builds a new dictionary on every call. The values use LF breaks, so assigning one to
        // FullText splits it into paragraphs.
        return new Dictionary<string, string>
        {
            { "CV", "CURRICULUM VITAE\nNom : [Votre Nom]\nEmail : [email@exemple.com]\n\nEXPÉRIENCE PROFESSIONNELLE\n- Poste | Entreprise | 2022 - 2026\n\nFORMATION\n- Diplôme | Établissement" },
            { "Lettre de motivation", "Objet : Candidature au poste de [Intitulé]\n\nMadame, Monsieur,\n\nC'est avec un grand intérêt que je vous soumets ma candidature..." },
            { "Lettre administrative", "Objet : Demande officielle\nRéférence : REF-2026-001\n\nMadame, Monsieur,\n\nPar la présente, j'ai l'honneur de solliciter..." },
            { "Rapport professionnel", "RAPPORT PROFESSIONNEL\nAuteur : DUPONT.J\nDate : 2026\n\n1. RÉSUMÉ EXÉCUTIF\n...\n2. ANALYSE\n...\n3. RECOMMANDATIONS\n..." },
            { "Facture", "FACTURE N° FAC-2026-001\nÉmetteur : SOLNEZA\nClient : [Nom du client]\n\nDésignation | Qté | PU HT | Total HT\nPrestation | 1 | 500,00 € | 500,00 €\n\nTotal TTC : 600,00 €" },
            { "Devis", "DEVIS N° DEV-2026-001\nValidité : 30 jours\nClient : [Nom du client]\n\nTotal estimé TTC : 0,00 €" },
            { "Compte rendu", "COMPTE RENDU DE RÉUNION\nDate : 2026\nParticipants : ...\n\nOrdre du jour :\n1. ...\nDécisions :\n- ..." },
            { "Contrat vierge", "CONTRAT DE PRESTATION DE SERVICES\nEntre les soussignés :\n1. SOLNEZA\n2. [Client]\n\nArticle 1 : Objet\n..." }
        };
    }
}
