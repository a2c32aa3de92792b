/*
 * Checks the notes store and its exporters: notes are saved into a database under a fresh db
 * subfolder, searched under trash and favourite rules, and written out as text and PDF. The PDF
 * check reads the first page's content stream and counts the text-showing operators.
 */
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Solneza.Office.Core;

namespace Solneza.Office.Tests;

public class NotesTests : TempFolder
{
    /// <summary>
    /// Each call opens the same database path, so engines created within one test share their data,
    /// while each test class instance gets its own folder.
    /// </summary>
    private NotesEngine Engine() => new(PathOf(Path.Combine("db", "notes.db")));

    [Fact]
    public void SaveNote_InsertsThenUpdatesSameId()
    {
        var engine = Engine();
        var note = new NoteItem { Title = "Nouvelle note", Content = "a" };
        var id = engine.SaveNote(note);
        Assert.True(id > 0);

        note.Title = "Renommée";
        // Saving the same object again must update rather than insert. The id stays the same, and
        // Search then finds a single note carrying the new title.
        Assert.Equal(id, engine.SaveNote(note));
        var saved = Assert.Single(engine.Search());
        Assert.Equal((id, "Renommée"), (saved.Id, saved.Title));
    }

    [Fact]
    public void Search_FiltersTextHidesTrashAndListsFavouritesFirst()
    {
        var engine = Engine();
        engine.SaveNote(new NoteItem { Title = "favori", Content = "texte alpha", IsFavorite = true });
        engine.SaveNote(new NoteItem { Title = "alpha simple" });
        engine.SaveNote(new NoteItem { Title = "corbeille", Tags = "alpha", IsTrashed = true });
        engine.SaveNote(new NoteItem { Title = "beta" });

        // "alpha" is found in a title, a body and a tag. The trashed note is hidden by default and
        // the favourite comes first. "beta" never matches, so the count is 3 with the trash
        // included.
        Assert.Equal(["favori", "alpha simple"], engine.Search("alpha").Select(n => n.Title));
        Assert.Equal(3, engine.Search("alpha", includeTrashed: true).Count);
    }

    [Fact]
    public void Exports_WriteTxtLayoutAndPdf()
    {
        var note = new NoteItem { Title = "Titre", Content = "Corps", Tags = "t1" };
        NotesEngine.ExportToTxt(note, PathOf("n.txt"));
        // The text layout is the title, then a bracketed category followed by the tags, a blank
        // line and the body. The parts are joined with \n, with no final newline.
        Assert.Equal("Titre\n[Général] t1\n\nCorps", File.ReadAllText(PathOf("n.txt")));

        // One explicit line break plus about 800 characters of words forces at least one wrapped
        // line.
        note.Content = "Première ligne\nDeuxième " + string.Concat(Enumerable.Repeat("mot ", 200));
        NotesEngine.ExportToPdf(note, PathOf("n.pdf"));
        using var pdf = PdfReader.Open(PathOf("n.pdf"), PdfDocumentOpenMode.Import);
        // The title and at least one line a break and a wrap in the body, each drawn on its own.
        var shown = ContentReader.ReadContent(pdf.Pages[0]).OfType<COperator>().Count(o => o.OpCode.Name == "Tj");
        Assert.True(shown >= 4, shown + " text lines");
    }
}
