/*
 * Checks paths, file sizes and zip archives against fixed limits and throws on any failure instead
 * of returning a status. ValidateSafePath stands alone and returns the normalized target path.
 * ValidateZipArchiveSafety first applies ValidateFileSize to the archive file. It then scans each
 * entry's name and declared size without extracting anything.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Solneza.Office.Shared;

public static class SecurityGuard
{
    public const long MaxArchiveUncompressedBytes = 250L * 1024 * 1024; // 250 MB
    public const long MaxSingleFileBytes = 100L * 1024 * 1024;          // 100 MB

    public static string ValidateSafePath(string baseDirectory, string targetPath)
    {
        if (string.IsNullOrWhiteSpace(targetPath)) throw new ArgumentException("Path cannot be empty.", nameof(targetPath));
        var fullBase = Path.GetFullPath(baseDirectory);
        var fullTarget = Path.GetFullPath(targetPath);
        // The trailing separator stops a sibling such as C:\data2 from passing a plain prefix
        // match against C:\data.
        var baseWithSeparator = fullBase.EndsWith(Path.DirectorySeparatorChar) ? fullBase : fullBase + Path.DirectorySeparatorChar;
        // The base directory itself is accepted. The comparison ignores case on every platform.
        if (!fullTarget.Equals(fullBase, StringComparison.OrdinalIgnoreCase)
            && !fullTarget.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase))
            throw new UnauthorizedAccessException("Path traversal blocked: " + targetPath);
        return fullTarget;
    }

    public static void ValidateFileSize(string filePath)
    {
        var info = new FileInfo(filePath);
        if (!info.Exists) throw new FileNotFoundException("File not found.", filePath);
        // A file of exactly 100 MB passes, and 100 MB is 104857600 bytes divided by 1048576.
        if (info.Length > MaxSingleFileBytes)
            throw new InvalidOperationException($"File exceeds maximum allowed size ({MaxSingleFileBytes / 1048576} MB).");
    }

    public static void ValidateZipArchiveSafety(string archivePath)
    {
        ValidateFileSize(archivePath);
        using var archive = ZipFile.OpenRead(archivePath);
        long totalUncompressed = 0;
        foreach (var entry in archive.Entries)
        {
            // Any name that contains two consecutive dots is refused, including a..b.txt.
            if (entry.FullName.Contains("..", StringComparison.Ordinal) || Path.IsPathRooted(entry.FullName))
                throw new UnauthorizedAccessException("Unsafe archive entry path: " + entry.FullName);
            // Adds up the sizes the entries declare and stops at the first entry that takes the
            // total past 250 MB.
            totalUncompressed += entry.Length;
            if (totalUncompressed > MaxArchiveUncompressedBytes)
                throw new InvalidOperationException("Archive uncompressed size exceeds safety limit.");
        }
    }
}
