using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Solneza.Office.Shared;

namespace Solneza.Office.Core;

/// <summary>
/// Every file is passed to SecurityGuard.ValidateFileSize before PdfReader opens it.
/// </summary>
public static class PdfEngine
{
    public static int GetPageCount(string pdfPath)
    {
        SecurityGuard.ValidateFileSize(pdfPath);
        // InformationOnly is enough to read the page count, and the document cannot be modified or
        // saved.
        using var doc = PdfReader.Open(pdfPath, PdfDocumentOpenMode.InformationOnly);
        return doc.PageCount;
    }

    public static void Merge(IEnumerable<string> inputPaths, string outputPath)
    {
        // Pages can only be added to another document from sources opened in Import mode.
        using var output = new PdfDocument();
        output.Info.Creator = "SOLNEZA OFFICE STUDIO V1.0.0";
        foreach (var path in inputPaths)
        {
            SecurityGuard.ValidateFileSize(path);
            // Each source is disposed at the end of its iteration, after its pages have been
            // imported into the output.
            using var input = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            for (int i = 0; i < input.PageCount; i++)
                output.AddPage(input.Pages[i]);
        }
        output.Save(outputPath);
    }

    public static List<string> Split(string inputPath, string outputDir)
    {
        SecurityGuard.ValidateFileSize(inputPath);
        Directory.CreateDirectory(outputDir);
        var produced = new List<string>();
        using var input = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import);
        string baseName = Path.GetFileNameWithoutExtension(inputPath);
        for (int i = 0; i < input.PageCount; i++)
        {
            using var single = new PdfDocument();
            single.AddPage(input.Pages[i]);
            // File names are numbered from 1, e.g. report_page_1.pdf for the first page.
            string dest = Path.Combine(outputDir, $"{baseName}_page_{i + 1}.pdf");
            single.Save(dest);
            produced.Add(dest);
        }
        return produced;
    }

    /// <summary>Extrait les pages indiquées (1-basé) vers un PDF unique.</summary>
    public static void ExtractPages(string inputPath, string outputPath, IEnumerable<int> oneBasedPages)
    {
        SecurityGuard.ValidateFileSize(inputPath);
        using var input = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import);
        using var output = new PdfDocument();
        foreach (var p in oneBasedPages)
        {
            // Page numbers out of range are skipped without error. The given order is kept, and a
            // repeated number adds that page again.
            if (p >= 1 && p <= input.PageCount)
                output.AddPage(input.Pages[p - 1]);
        }
        output.Save(outputPath);
    }

    public static void RotateAllPages(string inputPath, string outputPath, int degrees = 90)
    {
        SecurityGuard.ValidateFileSize(inputPath);
        using var doc = PdfReader.Open(inputPath, PdfDocumentOpenMode.Modify);
        foreach (var page in doc.Pages)
            page.Rotate = (page.Rotate + degrees) % 360;
        doc.Save(outputPath);
    }

    public static void AddWatermark(string inputPath, string outputPath, string watermarkText)
    {
        SecurityGuard.ValidateFileSize(inputPath);
        using var doc = PdfReader.Open(inputPath, PdfDocumentOpenMode.Modify);
        var font = new XFont("Arial", 36, XFontStyle.Bold);
        // Alpha 64 of 255 gives red text at about 25% opacity.
        var brush = new XSolidBrush(XColor.FromArgb(64, 200, 30, 30));
        foreach (var page in doc.Pages)
        {
            // Append draws over the existing page content instead of replacing it.
            using var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            // Moves the origin to the page centre before rotating, so text drawn centred at (0, 0)
            // runs diagonally through the middle.
            gfx.TranslateTransform(page.Width / 2, page.Height / 2);
            gfx.RotateTransform(-45);
            gfx.DrawString(watermarkText, font, brush, new XPoint(0, 0), XStringFormats.Center);
        }
        doc.Save(outputPath);
    }

    /// <summary>Convertit une liste d'images en un PDF.</summary>
    public static void ImagesToPdf(IEnumerable<string> imagePaths, string outputPath)
    {
        using var doc = new PdfDocument();
        doc.Info.Creator = "SOLNEZA OFFICE STUDIO V1.0.0";
        foreach (var path in imagePaths)
        {
            SecurityGuard.ValidateFileSize(path);
            var page = doc.AddPage();
            using var image = XImage.FromFile(path);
            // The page takes the image's size in points, so the image fills it at natural size.
            // This is set before XGraphics is created for the page.
            page.Width = image.PointWidth;
            page.Height = image.PointHeight;
            using var gfx = XGraphics.FromPdfPage(page);
            gfx.DrawImage(image, 0, 0, page.Width, page.Height);
        }
        doc.Save(outputPath);
    }

    /// <summary>Chiffre un PDF avec mot de passe utilisateur et propriétaire.</summary>
    public static void ProtectWithPassword(string inputPath, string outputPath, string userPassword, string ownerPassword)
    {
        SecurityGuard.ValidateFileSize(inputPath);
        using var doc = PdfReader.Open(inputPath, PdfDocumentOpenMode.Modify);
        // The user password is needed to open the file and the owner password to change
        // permissions. Printing stays allowed and content extraction is denied.
        doc.SecuritySettings.UserPassword = userPassword;
        doc.SecuritySettings.OwnerPassword = ownerPassword;
        doc.SecuritySettings.PermitPrint = true;
        doc.SecuritySettings.PermitExtractContent = false;
        doc.Save(outputPath);
    }
}
