/*
 * Checks the PDF tools on small generated files: merging, splitting, picking pages, rotating,
 * watermarking, converting images, password protection and the missing-file case. Each page that
 * MakePdf builds has its own width, so reading a width back after a page operation shows which
 * source page landed where.
 */
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Solneza.Office.Core;

namespace Solneza.Office.Tests;

public class PdfTests : TempFolder
{
    /// <summary>Pages 100, 101, ... points wide, so each can be told apart.</summary>
    private string MakePdf(string name, int pages)
    {
        var path = PathOf(name + ".pdf");
        using var pdf = new PdfDocument();
        for (int i = 0; i < pages; i++)
            pdf.AddPage().Width = 100 + i;
        pdf.Save(path);
        return path;
    }

    /// <summary>
    /// Import mode is enough to read page sizes and rotation without editing the file.
    /// </summary>
    private static PdfDocument Read(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import);

    [Fact]
    public void MergeAndSplit_CountPagesAndNameFiles()
    {
        // 2 + 3 pages give 5. The third merged page is the first page of b, so its split file must
        // be 100 points wide.
        PdfEngine.Merge([MakePdf("a", 2), MakePdf("b", 3)], PathOf("merged.pdf"));
        Assert.Equal(5, PdfEngine.GetPageCount(PathOf("merged.pdf")));

        // Split names each file after the source stem plus _page_ and a number counting from 1,
        // inside the target folder.
        var files = PdfEngine.Split(PathOf("merged.pdf"), PathOf("Split_merged"));
        Assert.Equal(Enumerable.Range(1, 5).Select(i => Path.Combine(PathOf("Split_merged"), $"merged_page_{i}.pdf")), files);
        Assert.All(files, f => Assert.Equal(1, PdfEngine.GetPageCount(f)));
        using var third = Read(files[2]);
        Assert.Equal(100, third.Pages[0].Width.Point);
    }

    [Fact]
    public void ExtractPages_KeepsOrderAndSkipsOutOfRange()
    {
        // Page numbers are 1-based and kept in request order. Page 3 gives width 102, 0 and 9 lie
        // outside 1..3 and are dropped, and page 1 gives width 100.
        PdfEngine.ExtractPages(MakePdf("a", 3), PathOf("x.pdf"), [3, 0, 1, 9]);
        using var pdf = Read(PathOf("x.pdf"));
        Assert.Equal([102.0, 100.0], pdf.Pages.Cast<PdfPage>().Select(p => p.Width.Point));
    }

    [Fact]
    public void RotateAndWatermark_KeepEveryPage()
    {
        PdfEngine.RotateAllPages(MakePdf("a", 2), PathOf("r.pdf"), 90);
        using (var rotated = Read(PathOf("r.pdf")))
            Assert.All(rotated.Pages.Cast<PdfPage>(), p => Assert.Equal(90, p.Rotate));

        PdfEngine.AddWatermark(PathOf("r.pdf"), PathOf("w.pdf"), "SOLNEZA OFFICE STUDIO");
        Assert.Equal(2, PdfEngine.GetPageCount(PathOf("w.pdf")));
        // A larger output is the only sign here that the watermark text was drawn.
        Assert.True(new FileInfo(PathOf("w.pdf")).Length > new FileInfo(PathOf("r.pdf")).Length);
    }

    [Fact]
    public void ImagesToPdf_SizesEachPageFromItsImage()
    {
        using (var image = new Image<Rgba32>(120, 60))
            image.SaveAsPng(PathOf("i.png"));
        // At 72 points per inch, 120 * 72 / 96 = 90 and 60 * 72 / 96 = 45.
        PdfEngine.ImagesToPdf([PathOf("i.png")], PathOf("i.pdf"));
        using var pdf = Read(PathOf("i.pdf"));
        // 120 x 60 pixels at 96 dpi
        Assert.Equal((90.0, 45.0), (pdf.Pages[0].Width.Point, pdf.Pages[0].Height.Point));
    }

    [Fact]
    public void ProtectWithPassword_OpensWithUserPasswordOnly()
    {
        PdfEngine.ProtectWithPassword(MakePdf("a", 1), PathOf("s.pdf"), "user", "owner");
        // Opening without a password must fail, while the user password alone opens the single
        // page.
        Assert.ThrowsAny<Exception>(() => PdfReader.Open(PathOf("s.pdf"), PdfDocumentOpenMode.ReadOnly).Dispose());
        using var pdf = PdfReader.Open(PathOf("s.pdf"), "user", PdfDocumentOpenMode.ReadOnly);
        Assert.Equal(1, pdf.PageCount);
    }

    [Fact]
    public void MissingFile_IsRefusedBySizeCheck()
    {
        // A path that does not exist must raise FileNotFoundException rather than return a count.
        Assert.Throws<FileNotFoundException>(() => PdfEngine.GetPageCount(PathOf("absent.pdf")));
    }
}
