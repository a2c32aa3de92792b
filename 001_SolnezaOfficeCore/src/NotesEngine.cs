using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Drawing.Layout.enums;

namespace Solneza.Office.Core;

/// <summary>
/// IsTrashed marks a soft delete. Search hides such notes unless includeTrashed is set.
/// </summary>
public class NoteItem
{
    public long Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Notebook { get; set; } = "Général";
    public string Tags { get; set; } = string.Empty;
    public bool IsFavorite { get; set; }
    public bool IsTrashed { get; set; }
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Note store that uses the same one-connection-per-call pattern as DocumentManagerEngine.
/// </summary>
public class NotesEngine
{
    private readonly string _connString;

    public NotesEngine(string dbPath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbPath))!);
        _connString = "Data Source=" + dbPath;
        Initialize();
    }

    private void Initialize()
    {
        using var conn = new SqliteConnection(_connString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS Notes (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Title TEXT NOT NULL,
                Content TEXT NOT NULL,
                Notebook TEXT NOT NULL,
                Tags TEXT NOT NULL,
                IsFavorite INTEGER NOT NULL DEFAULT 0,
                IsTrashed INTEGER NOT NULL DEFAULT 0,
                UpdatedAt TEXT NOT NULL
            );";
        cmd.ExecuteNonQuery();
    }

    public long SaveNote(NoteItem note)
    {
        using var conn = new SqliteConnection(_connString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // Set before the branch so that insert and update store the same time and the caller's
        // object shows it.
        note.UpdatedAt = DateTime.UtcNow;

        // An Id of 0 means the note is unsaved. Any other Id updates that row.
        if (note.Id == 0)
        {
            // Both statements run in one command. The INSERT returns no rows, so ExecuteScalar
            // yields the new rowid as Int64, which makes the cast to long valid.
            cmd.CommandText = @"
                INSERT INTO Notes (Title, Content, Notebook, Tags, IsFavorite, IsTrashed, UpdatedAt)
                VALUES ($t, $c, $n, $g, $f, $tr, $u);
                SELECT last_insert_rowid();";
        }
        else
        {
            // SELECT $id echoes the given Id even when no row matched, so updating a missing Id
            // returns that Id unchanged.
            cmd.CommandText = @"
                UPDATE Notes SET Title=$t, Content=$c, Notebook=$n, Tags=$g, IsFavorite=$f, IsTrashed=$tr, UpdatedAt=$u
                WHERE Id=$id;
                SELECT $id;";
            cmd.Parameters.AddWithValue("$id", note.Id);
        }

        cmd.Parameters.AddWithValue("$t", note.Title);
        cmd.Parameters.AddWithValue("$c", note.Content);
        cmd.Parameters.AddWithValue("$n", note.Notebook);
        cmd.Parameters.AddWithValue("$g", note.Tags);
        cmd.Parameters.AddWithValue("$f", note.IsFavorite ? 1 : 0);
        cmd.Parameters.AddWithValue("$tr", note.IsTrashed ? 1 : 0);
        cmd.Parameters.AddWithValue("$u", note.UpdatedAt.ToString("O"));

        note.Id = (long)(cmd.ExecuteScalar() ?? 0L);
        return note.Id;
    }

    public List<NoteItem> Search(string query = "", bool includeTrashed = false)
    {
        var list = new List<NoteItem>();
        using var conn = new SqliteConnection(_connString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"
            SELECT Id, Title, Content, Notebook, Tags, IsFavorite, IsTrashed, UpdatedAt
            FROM Notes
            WHERE ($inc = 1 OR IsTrashed = 0)
              AND ($q = '' OR Title LIKE $like OR Content LIKE $like OR Tags LIKE $like)
            ORDER BY IsFavorite DESC, UpdatedAt DESC;";
        cmd.Parameters.AddWithValue("$inc", includeTrashed ? 1 : 0);
        cmd.Parameters.AddWithValue("$q", query ?? string.Empty);
        // A null query gives "%%", and $q is empty, so every note passes the text filter.
        cmd.Parameters.AddWithValue("$like", "%" + query + "%");

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            list.Add(new NoteItem
            {
                Id = reader.GetInt64(0),
                Title = reader.GetString(1),
                Content = reader.GetString(2),
                Notebook = reader.GetString(3),
                Tags = reader.GetString(4),
                IsFavorite = reader.GetInt32(5) == 1,
                IsTrashed = reader.GetInt32(6) == 1,
                UpdatedAt = DateTime.Parse(reader.GetString(7), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            });
        }
        return list;
    }

    public static void ExportToTxt(NoteItem note, string path)
    {
        // Layout is title, then "[notebook] tags", then a blank line, then content. Lines end with
        // "\n" on every platform.
        File.WriteAllText(path, $"{note.Title}\n[{note.Notebook}] {note.Tags}\n\n{note.Content}");
    }

    public static void ExportToPdf(NoteItem note, string path)
    {
        using var doc = new PdfDocument();
        var page = doc.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var titleFont = new XFont("Arial", 16, XFontStyle.Bold);
        var bodyFont = new XFont("Arial", 11, XFontStyle.Regular);
        gfx.DrawString(note.Title, titleFont, XBrushes.Purple, 40, 40);
        // The body box starts 40 pt in from the left and 80 pt down, leaving 40 pt at the right
        // and bottom. On a 595 × 842 pt page it is 515 × 722 pt. The text formatter wraps long
        // lines to the box and starts a new line at each line break.
        new XTextFormatter(gfx).DrawString(note.Content, bodyFont, XBrushes.Black,
            new XRect(40, 80, page.Width - 80, page.Height - 120),
            new TextFormatAlignment { Horizontal = XParagraphAlignment.Left, Vertical = XVerticalAlignment.Top });
        doc.Save(path);
    }
}
