/*
 * Checks the word-processor engine. Setting FullText splits it into paragraphs and updates the
 * counts, find and replace rewrites the text, and documents round-trip through docx and txt files.
 * It also expects unknown extensions and docx archives holding an entry path with .. to be
 * refused. PDF export must break pages after 41 paragraphs, and the CV template must split into
 * its lines.
 */
using System.IO.Compression;
using Solneza.Office.Core;

namespace Solneza.Office.Tests;

public class WriterTests : TempFolder
{
    [Fact]
    public void TextChanged_CountsWordsAndCharactersOfBothParagraphs()
    {
        var doc = WriterEngine.CreateNew();
        // The input uses \n, yet the character count is 16 + Environment.NewLine.Length + 17, so
        // the paragraphs are counted joined by the platform newline. The words number 3 + 2 = 5.
        doc.FullText = "Bonjour le monde\nSecond paragraphe";
        Assert.Equal(new[] { "Bonjour le monde", "Second paragraphe" }, doc.Paragraphs);
        Assert.Equal(5, doc.WordCount);
        Assert.Equal(16 + Environment.NewLine.Length + 17, doc.CharacterCount);
    }

    [Fact]
    public void FindAndReplace_CountsIgnoresEmptyFindAndDoesNotRematchItsReplacement()
    {
        var doc = WriterEngine.CreateNew();
        doc.FullText = "Chat noir, CHAT blanc\nun chat";
        // With ignore case on, Chat, CHAT and chat all match, and FullText is read back joined
        // with Environment.NewLine.
        Assert.Equal(3, WriterEngine.FindAndReplace(doc, "chat", "chien", true));
        Assert.Equal("chien noir, chien blanc" + Environment.NewLine + "un chien", doc.FullText);

        Assert.Equal(0, WriterEngine.FindAndReplace(doc, "", "x"));

        doc.FullText = "a-a";
        // Scanning resumes after each inserted replacement. So "a-a" yields 2 replacements and
        // "aa-aa", and the newly inserted a's are never matched again.
        Assert.Equal(2, WriterEngine.FindAndReplace(doc, "a", "aa"));
        Assert.Equal("aa-aa", doc.FullText);
    }

    [Theory]
    [InlineData("doc.docx")]
    [InlineData("doc.txt")]
    public void SaveThenOpen_KeepsParagraphs(string name)
    {
        var doc = WriterEngine.CreateNew();
        // The trailing \n leaves an empty last paragraph, which both formats must keep. The title
        // is the file name without its extension.
        doc.FullText = "Premier\nDeuxième é\n";
        WriterEngine.Save(doc, PathOf(name));

        var opened = WriterEngine.Open(PathOf(name));
        Assert.Equal(new[] { "Premier", "Deuxième é", "" }, opened.Paragraphs);
        Assert.Equal("doc", opened.Title);
    }

    [Fact]
    public void UnsupportedExtension_IsRefusedOnSaveAndOpen()
    {
        File.WriteAllText(PathOf("a.xyz"), "x");
        Assert.Throws<NotSupportedException>(() => WriterEngine.Open(PathOf("a.xyz")));
        Assert.Throws<NotSupportedException>(() => WriterEngine.Save(WriterEngine.CreateNew(), PathOf("b.xyz")));
    }

    [Fact]
    public void Open_RefusesDocxWithTraversalEntry()
    {
        WriterEngine.Save(WriterEngine.CreateNew(), PathOf("evil.docx"));
        // Adding an entry whose path climbs out with .. turns a valid docx into one that Open must
        // reject.
        using (var zip = ZipFile.Open(PathOf("evil.docx"), ZipArchiveMode.Update))
            zip.CreateEntry("../evil.txt");

        Assert.Throws<UnauthorizedAccessException>(() => WriterEngine.Open(PathOf("evil.docx")));
    }

    [Fact]
    public void ExportPdf_BreaksPageAfter41Paragraphs()
    {
        var doc = WriterEngine.CreateNew();
        // 42 one-line paragraphs are one more than fit on a page, so a second page is expected.
        doc.Paragraphs = Enumerable.Range(1, 42).Select(i => "Ligne " + i).ToList();
        WriterEngine.ExportPdf(doc, PathOf("w.pdf"));
        Assert.Equal(2, PdfEngine.GetPageCount(PathOf("w.pdf")));
    }

    [Fact]
    public void Template_SplitsIntoItsLines()
    {
        var doc = WriterEngine.CreateNew();
        doc.FullText = WriterEngine.GetProfessionalTemplates()["CV"];
        Assert.Equal(9, doc.Paragraphs.Count);
        Assert.Equal("CURRICULUM VITAE", doc.Paragraphs[0]);
    }
}
