/*
 * Checks the slide-deck engine: slides are added and duplicated in a project, saved as pptx and
 * reopened, exported to PDF, and rewritten by a template. The pptx check runs the Open XML
 * validator and walks each slide's layout, master and theme chain and its shapes. The PDF check
 * counts the text operators on one page.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Validation;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Solneza.Office.Core;

namespace Solneza.Office.Tests;

public class PresentationTests : TempFolder
{
    /// <summary>
    /// A new project already holds one slide titled "Titre de la diapositive", so two AddSlide
    /// calls give three slides. The third slide has no body.
    /// </summary>
    private static PresentationProject ThreeSlides()
    {
        var proj = PresentationEngine.CreateNew();
        PresentationEngine.AddSlide(proj, "Deux", "Corps deux");
        PresentationEngine.AddSlide(proj, "Trois");
        return proj;
    }

    [Fact]
    public void DuplicateSlide_InsertsCopyAfterSourceAndIgnoresOutOfRange()
    {
        var proj = ThreeSlides();
        // Duplicating index 1 inserts "Deux (Copie)" with the same body right after the source.
        // After that there are four slides, so index 4 is one past the end; -1 is negative. Both
        // of those calls must change nothing.
        PresentationEngine.DuplicateSlide(proj, 1);
        PresentationEngine.DuplicateSlide(proj, 4);
        PresentationEngine.DuplicateSlide(proj, -1);

        Assert.Equal(["Titre de la diapositive", "Deux", "Deux (Copie)", "Trois"], proj.Slides.Select(s => s.Title));
        Assert.Equal("Corps deux", proj.Slides[2].Body);
    }

    [Fact]
    public void SaveThenOpenPptx_KeepsTitlesAndBodiesInOrder()
    {
        var proj = ThreeSlides();
        PresentationEngine.SavePptx(proj, PathOf("p.pptx"));
        using (var doc = PresentationDocument.Open(PathOf("p.pptx"), false))
        {
            // Presentation programs need the sizes and each slide's layout, master and theme.
            Assert.Empty(new OpenXmlValidator().Validate(doc).Select(e => e.Description));
            Assert.All(doc.PresentationPart!.SlideParts, s => Assert.NotNull(s.SlideLayoutPart?.SlideMasterPart?.ThemePart));
            // Each text box has a place and a size on the slide.
            Assert.All(doc.PresentationPart.SlideParts.SelectMany(s => s.Slide!.Descendants<Shape>()),
                shape => Assert.NotNull(shape.ShapeProperties?.Transform2D?.Extents));
        }

        // The title comes from the file name without its extension, and titles and bodies must
        // come back in slide order.
        var opened = PresentationEngine.OpenPptx(PathOf("p.pptx"));
        Assert.Equal(proj.Slides.Select(s => (s.Title, s.Body)), opened.Slides.Select(s => (s.Title, s.Body)));
        Assert.Equal("p", opened.Title);
    }

    [Fact]
    public void ExportPdf_WritesOnePagePerSlide()
    {
        var proj = ThreeSlides();
        // The newline splits the body into two drawn lines, so the second page shows four text
        // operators.
        proj.Slides[1].Body = "Un\nDeux";
        PresentationEngine.ExportPdf(proj, PathOf("p.pdf"));
        using var pdf = PdfReader.Open(PathOf("p.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(3, pdf.PageCount);
        // Title, two body lines and footer, each drawn on its own.
        Assert.Equal(4, ContentReader.ReadContent(pdf.Pages[1]).OfType<COperator>().Count(o => o.OpCode.Name == "Tj"));
    }

    [Fact]
    public void Template_WritesFirstSlide()
    {
        var proj = ThreeSlides();
        // The template rewrites the first slide's title but leaves the following slides as they
        // were.
        PresentationEngine.GetTemplates()["Entreprises"](proj);
        Assert.Equal("Présentation d'Entreprise", proj.Slides[0].Title);
        Assert.Equal("Deux", proj.Slides[1].Title);
    }
}
