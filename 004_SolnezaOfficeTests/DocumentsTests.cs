/*
 * Checks the recent-documents store kept in a database file and the timestamped backup copy
 * helper. Paths are recorded with the module that opened them, then listed, searched and filtered
 * by favourite.
 */
using Solneza.Office.Core;

namespace Solneza.Office.Tests;

public class DocumentsTests : TempFolder
{
    [Fact]
    public void RecordOpen_KeepsOneRowPerPathWithLatestModuleAndSearches()
    {
        // The db subfolder does not yet exist inside the temp folder, so the engine must create
        // it.
        var docs = new DocumentManagerEngine(PathOf(Path.Combine("db", "documents.db")));
        docs.RecordOpen(PathOf("rapport.docx"), "Writer");
        docs.RecordOpen(PathOf("budget.xlsx"), "Writer");
        // Recording the same path again must update its row, leaving two rows with budget.xlsx now
        // under Calc. The search for "calc" then finds that row by its module type.
        docs.RecordOpen(PathOf("budget.xlsx"), "Calc");

        var all = docs.GetDocuments();
        Assert.Equal(["budget.xlsx", "rapport.docx"], all.Select(d => d.FileName));
        Assert.Equal("Calc", all[0].ModuleType);
        Assert.Equal("budget.xlsx", Assert.Single(docs.GetDocuments("calc")).FileName);
        Assert.Empty(docs.GetDocuments("zzz"));

        docs.ToggleFavorite(PathOf("rapport.docx"), true);
        Assert.Equal("rapport.docx", Assert.Single(docs.GetDocuments("", onlyFavorites: true)).FileName);

        // A plain file name stands in the current folder.
        var current = Directory.GetCurrentDirectory();
        // The current directory is process-wide, so it is restored in finally to avoid disturbing
        // other tests.
        Directory.SetCurrentDirectory(Dir);
        try { new DocumentManagerEngine("documents.db"); }
        finally { Directory.SetCurrentDirectory(current); }
        Assert.True(File.Exists(PathOf("documents.db")));
    }

    [Fact]
    public void CreateAutoBackup_CopiesUnderStampedName()
    {
        File.WriteAllText(PathOf("note.txt"), "contenu");
        var dest = DocumentManagerEngine.CreateAutoBackup(PathOf("note.txt"), PathOf("backup"));

        // Expects the file stem, an underscore, a 14-digit stamp and the original extension. The
        // copy must sit inside the backup folder, which did not exist before the call.
        Assert.Matches(@"^note_\d{14}\.txt$", Path.GetFileName(dest));
        Assert.Equal(PathOf("backup"), Path.GetDirectoryName(dest));
        Assert.Equal("contenu", File.ReadAllText(dest));
    }
}
