using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Solneza.Office.Core;

/// <summary>
/// One row of the Documents table. FilePath is the unique key and LastOpened is kept in UTC.
/// </summary>
public class DocumentRecord
{
    public long Id { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string ModuleType { get; set; } = "Writer";
    public bool IsFavorite { get; set; }
    public DateTime LastOpened { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Store for recent and favourite documents. Every call opens and disposes its own SQLite
/// connection, so an instance holds only the connection string.
/// </summary>
public class DocumentManagerEngine
{
    private readonly string _connString;

    public DocumentManagerEngine(string dbPath)
    {
        // SQLite creates the database file on open, but the directory holding it must already
        // exist.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbPath))!);
        _connString = "Data Source=" + dbPath;
        Initialize();
    }

    private void Initialize()
    {
        using var conn = new SqliteConnection(_connString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // IF NOT EXISTS lets this run on every construction without touching existing rows. The
        // UNIQUE constraint on FilePath is what the ON CONFLICT clause in RecordOpen depends on.
        cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS Documents (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                FilePath TEXT NOT NULL UNIQUE,
                FileName TEXT NOT NULL,
                ModuleType TEXT NOT NULL,
                IsFavorite INTEGER NOT NULL DEFAULT 0,
                LastOpened TEXT NOT NULL
            );";
        cmd.ExecuteNonQuery();
    }

    public void RecordOpen(string filePath, string moduleType)
    {
        using var conn = new SqliteConnection(_connString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // Upsert: a reopened path keeps its Id, FileName and IsFavorite, and only LastOpened and
        // ModuleType change.
        cmd.CommandText = @"
            INSERT INTO Documents (FilePath, FileName, ModuleType, IsFavorite, LastOpened)
            VALUES ($p, $n, $m, 0, $d)
            ON CONFLICT(FilePath) DO UPDATE SET LastOpened=$d, ModuleType=$m;";
        cmd.Parameters.AddWithValue("$p", filePath);
        cmd.Parameters.AddWithValue("$n", Path.GetFileName(filePath));
        cmd.Parameters.AddWithValue("$m", moduleType);
        // The round-trip "O" format of a UTC time has a fixed width, so these strings sort
        // chronologically as text, which ORDER BY LastOpened relies on.
        cmd.Parameters.AddWithValue("$d", DateTime.UtcNow.ToString("O"));
        cmd.ExecuteNonQuery();
    }

    public void ToggleFavorite(string filePath, bool favorite)
    {
        using var conn = new SqliteConnection(_connString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // A path that was never recorded matches no row, so nothing changes.
        cmd.CommandText = "UPDATE Documents SET IsFavorite=$f WHERE FilePath=$p;";
        cmd.Parameters.AddWithValue("$f", favorite ? 1 : 0);
        cmd.Parameters.AddWithValue("$p", filePath);
        cmd.ExecuteNonQuery();
    }

    public List<DocumentRecord> GetDocuments(string search = "", bool onlyFavorites = false)
    {
        var list = new List<DocumentRecord>();
        using var conn = new SqliteConnection(_connString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // An empty search turns the text filter off. Any % or _ in the search text acts as a LIKE
        // wildcard.
        cmd.CommandText = @"
            SELECT Id, FilePath, FileName, ModuleType, IsFavorite, LastOpened
            FROM Documents
            WHERE ($fav = 0 OR IsFavorite = 1)
              AND ($q = '' OR FileName LIKE $like OR ModuleType LIKE $like)
            ORDER BY LastOpened DESC;";
        cmd.Parameters.AddWithValue("$fav", onlyFavorites ? 1 : 0);
        cmd.Parameters.AddWithValue("$q", search ?? string.Empty);
        // A null search gives "%%" here, and $q is already empty, so all rows match.
        cmd.Parameters.AddWithValue("$like", "%" + search + "%");

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            list.Add(new DocumentRecord
            {
                Id = reader.GetInt64(0),
                FilePath = reader.GetString(1),
                FileName = reader.GetString(2),
                ModuleType = reader.GetString(3),
                IsFavorite = reader.GetInt32(4) == 1,
                LastOpened = DateTime.Parse(reader.GetString(5), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            });
        }
        return list;
    }

    /// <summary>Sauvegarde automatique horodatée avant enregistrement.</summary>
    public static string CreateAutoBackup(string sourcePath, string backupDir)
    {
        Directory.CreateDirectory(backupDir);
        // The name is stem_yyyyMMddHHmmss.ext in UTC with one-second resolution. A second backup
        // of the same file within that second replaces the first.
        string name = $"{Path.GetFileNameWithoutExtension(sourcePath)}_{DateTime.UtcNow:yyyyMMddHHmmss}{Path.GetExtension(sourcePath)}";
        string dest = Path.Combine(backupDir, name);
        File.Copy(sourcePath, dest, overwrite: true);
        return dest;
    }
}
