using System;
using System.Diagnostics;
using System.IO;

namespace Solneza.Office.Core;

/// <summary>
/// Passerelle de conversion documentaire via LibreOffice (soffice.exe).
/// </summary>
public static class LibreOfficeBridge
{
    /// <summary>
    /// Only the two default Windows install locations are probed. Returns null when neither file
    /// exists.
    /// </summary>
    public static string? FindSofficePath()
    {
        string[] candidates =
        {
            @"C:\Program Files\LibreOffice\program\soffice.exe",
            @"C:\Program Files (x86)\LibreOffice\program\soffice.exe",
        };
        foreach (var p in candidates)
            if (File.Exists(p)) return p;
        return null;
    }

    /// <summary>
    /// Probes the file system again on every read.
    /// </summary>
    public static bool IsAvailable => FindSofficePath() is not null;

    /// <summary>Convertit un fichier vers un format cible (ex: "pdf", "ods", "csv").</summary>
    public static string ConvertTo(string inputPath, string outputDir, string targetExtension)
    {
        string soffice = FindSofficePath()
            ?? throw new InvalidOperationException(
                "LibreOffice (soffice.exe) n'est pas installé sur ce système.");

        if (!File.Exists(inputPath))
            throw new FileNotFoundException("Fichier source introuvable.", inputPath);

        Directory.CreateDirectory(outputDir);
        // ".PDF" becomes "pdf", which serves both as the --convert-to target and as the extension
        // of the expected output file.
        string ext = targetExtension.TrimStart('.').ToLowerInvariant();
        // soffice writes outdir/stem.ext. A file of that name that is already there counts only
        // if the conversion rewrites it. The exit code is not read.
        string output = Path.Combine(outputDir, Path.GetFileNameWithoutExtension(inputPath) + "." + ext);
        DateTime? before = File.Exists(output) ? File.GetLastWriteTimeUtc(output) : null;

        var psi = new ProcessStartInfo
        {
            FileName = soffice,
            ArgumentList = { "--headless", "--norestore", "--convert-to", ext, "--outdir", outputDir, inputPath },
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };

        using var proc = Process.Start(psi) ?? throw new InvalidOperationException("Impossible de démarrer LibreOffice.");
        // Waits 60 seconds. Kill(true) ends the whole process tree, not just soffice.
        if (!proc.WaitForExit(60_000))
        {
            proc.Kill(true);
            throw new TimeoutException("La conversion LibreOffice a expiré.");
        }

        if (!File.Exists(output) || File.GetLastWriteTimeUtc(output) == before)
            throw new IOException("Échec de la conversion vers " + ext + ".");

        return output;
    }
}
