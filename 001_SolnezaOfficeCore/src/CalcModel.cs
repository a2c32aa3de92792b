/*
 * Keeps a spreadsheet workbook in memory: a workbook holds a list of sheets, and each sheet maps
 * cell addresses to raw text and to computed display values. Lookups fall back from computed to
 * raw text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solneza.Office.Core;

public class CalcSheet
{
    public string Name { get; set; } = "Feuille1";
    public Dictionary<string, string> RawCells { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Valeurs affichées (résultat des formules).</summary>
    public Dictionary<string, string> ComputedCells { get; } = new(StringComparer.OrdinalIgnoreCase);

    public void SetCell(string address, string value)
    {
        // Trimming and upper-casing makes " a1 " and "A1" the same key.
        address = address.Trim().ToUpperInvariant();
        // A null or empty value removes the raw entry instead of storing it. ComputedCells is left
        // as it is.
        if (string.IsNullOrEmpty(value))
        {
            RawCells.Remove(address);
            return;
        }
        RawCells[address] = value;
    }

    public string GetRaw(string address) =>
        RawCells.TryGetValue(address.Trim().ToUpperInvariant(), out var v) ? v : string.Empty;

    public string GetComputed(string address) =>
        ComputedCells.TryGetValue(address.Trim().ToUpperInvariant(), out var v) ? v : GetRaw(address);
}

public class CalcWorkbook
{
    public string Title { get; set; } = "Classeur1";
    public string FilePath { get; set; } = string.Empty;
    public List<CalcSheet> Sheets { get; } = [new CalcSheet { Name = "Feuille1" }];

    public CalcSheet GetOrAddSheet(string name)
    {
        // Names match case-insensitively, so "feuille1" returns the default sheet. A new sheet is
        // appended at the end.
        var sheet = Sheets.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (sheet is not null)
            return sheet;
        sheet = new CalcSheet { Name = name };
        Sheets.Add(sheet);
        return sheet;
    }
}
