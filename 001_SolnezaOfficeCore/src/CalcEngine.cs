/*
 * Evaluates, stores and exports a small spreadsheet model. Recalculate walks each sheet's raw
 * cells, and EvaluateCell resolves each formula through EvaluateExpression. That method runs a
 * single function call directly, or first replaces nested calls and cell references with their
 * values and hands the remaining arithmetic to DataTable.Compute. One visiting set is passed
 * through the whole evaluation of a top-level cell so that reference cycles are caught. SaveXlsx
 * and ExportPdf recalculate before writing, OpenXlsx recalculates after reading, and ExportCsv
 * reads the computed values as they stand.
 */
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Solneza.Office.Shared;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Solneza.Office.Core;

public static class CalcEngine
{
    /// <summary>
    /// Only the title is set here; the default title is used when the caller gives none.
    /// </summary>
    public static CalcWorkbook CreateNew(string title = "Classeur1") => new() { Title = title };

    /// <summary>
    /// Rebuilds every sheet's computed values from the raw cells. Nothing is cached between cells,
    /// so a cell referenced by several formulas is evaluated again for each use.
    /// </summary>
    public static void Recalculate(CalcWorkbook workbook)
    {
        foreach (var sheet in workbook.Sheets)
        {
            sheet.ComputedCells.Clear();
            // Iterates over a copy of the addresses rather than the dictionary itself.
            foreach (var address in sheet.RawCells.Keys.ToList())
            {
                // Each top-level cell starts with an empty visiting set, so a cycle found while
                // evaluating one cell does not mark the others.
                sheet.ComputedCells[address] = EvaluateCell(workbook, sheet, address, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            }
        }
    }

    /// <summary>
    /// The key joins the sheet name and the upper-case address, so "a1" and "A1" are the same cell.
    /// With A1 "=B1" and B1 "=A1", evaluating A1 adds A1, then B1, then fails to add A1 again and
    /// gives "#CIRC!". Reference substitution rethrows that value, so A1 also ends as "#CIRC!". The
    /// key is removed on every exit, so "=B1+B1" does not count as a cycle.
    /// </summary>
    private static string EvaluateCell(CalcWorkbook wb, CalcSheet sheet, string address, HashSet<string> visiting)
    {
        var key = sheet.Name + "!" + address.ToUpperInvariant();
        if (!visiting.Add(key)) return "#CIRC!";
        var raw = sheet.GetRaw(address);
        // Plain values, empty cells and null are returned unchanged.
        if (string.IsNullOrEmpty(raw) || !raw.StartsWith("="))
        {
            visiting.Remove(key);
            return raw;
        }
        try
        {
            var expr = raw[1..].Trim();
            var result = EvaluateExpression(wb, sheet, expr, visiting);
            visiting.Remove(key);
            return result;
        }
        catch (InvalidOperationException ex) when (ex.Message.StartsWith("#"))
        {
            visiting.Remove(key);
            return ex.Message;
        }
        catch (DivideByZeroException)
        {
            visiting.Remove(key);
            return "#DIV/0!";
        }
        catch
        {
            visiting.Remove(key);
            return "#ERR!";
        }
    }

    /// <summary>
    /// Tries three cases in order: a quoted literal or TODAY, a whole-expression function call, and
    /// finally arithmetic after calls and references have been replaced by their values.
    /// </summary>
    private static string EvaluateExpression(CalcWorkbook wb, CalcSheet sheet, string expr, HashSet<string> visiting)
    {
        // A quoted literal is returned without its quotes, so "\"oui\"" gives oui.
        if (expr.StartsWith('"') && expr.EndsWith('"') && expr.Length >= 2)
            return expr[1..^1];
        // The date comes back as text, e.g. 2024-03-05 in yyyy-MM-dd form, and not as a number.
        if (expr.Equals("TODAY()", StringComparison.OrdinalIgnoreCase) || expr.Equals("AUJOURDHUI()", StringComparison.OrdinalIgnoreCase))
            return DateTime.Today.ToString("yyyy-MM-dd");

        // The whole expression must be one call: the balancing group stops the argument text at
        // the parenthesis that closes the name's own, so "SUM(A1)+SUM(B1)" is no single call.
        // Names may contain accented capitals and dots, as in NB.SI.
        var funcMatch = Regex.Match(expr, @"^([A-ZÀ-Ü\.]+)\(" + BalancedArgs + @"\)$", RegexOptions.IgnoreCase);
        if (funcMatch.Success)
        {
            // The name is upper-cased, so "somme" and "SOMME" are the same function. Any name
            // missing from the switch gives "#NAME?".
            var name = funcMatch.Groups[1].Value.ToUpperInvariant();
            var args = SplitArgs(funcMatch.Groups[2].Value);
            return name switch
            {
                "SOMME" or "SUM" => SumRange(wb, sheet, args, visiting).ToString(CultureInfo.InvariantCulture),
                "MOYENNE" or "AVERAGE" => AverageRange(wb, sheet, args, visiting).ToString(CultureInfo.InvariantCulture),
                "MIN" => MinRange(wb, sheet, args, visiting).ToString(CultureInfo.InvariantCulture),
                "MAX" => MaxRange(wb, sheet, args, visiting).ToString(CultureInfo.InvariantCulture),
                "NB" or "COUNT" => CountRange(wb, sheet, args, visiting).ToString(CultureInfo.InvariantCulture),
                "ARRONDI" or "ROUND" => EvalRound(wb, sheet, args, visiting),
                "SI" or "IF" => EvalIf(wb, sheet, args, visiting),
                "NB.SI" or "COUNTIF" => EvalCountIf(wb, sheet, args, visiting),
                "SOMME.SI" or "SUMIF" => EvalSumIf(wb, sheet, args, visiting),
                "RECHERCHEV" or "VLOOKUP" => EvalVLookup(wb, sheet, args, visiting),
                _ => "#NAME?"
            };
        }

        // Each call inside a larger expression is replaced by its value first, so
        // "SUM(A1:A2)+SUM(B1:B2)" adds the two sums.
        expr = Regex.Replace(expr, @"[A-ZÀ-Ü\.]+\(" + BalancedArgs + @"\)", m =>
        {
            // The same visiting set is passed on, so a cycle that runs through a nested call is
            // still detected. Error results are thrown so that the enclosing EvaluateCell returns
            // them.
            var value = EvaluateExpression(wb, sheet, m.Value, visiting);
            if (value.StartsWith("#")) throw new InvalidOperationException(value);
            return value;
        }, RegexOptions.IgnoreCase);

        // Each reference is replaced by its value before arithmetic. Text becomes "0", unless the
        // reference is the whole expression: then the text itself is the result, so comparisons
        // and lookups see it. An unknown sheet prefix falls back to the current sheet. Only
        // upper-case column letters are matched. For example, with B1 = 1000, "B1*1.2" becomes
        // "1000*1.2".
        string? text = null;
        var refExpr = Regex.Replace(expr, @"(?:([A-Za-z0-9_]+)!)?([A-Z]+[0-9]+)", m =>
        {
            // A sheet prefix is looked up by name, ignoring case.
            var targetSheet = m.Groups[1].Success
                ? wb.Sheets.FirstOrDefault(s => s.Name.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) ?? sheet
                : sheet;
            var value = EvaluateCell(wb, targetSheet, m.Groups[2].Value, visiting);
            if (value.StartsWith("#")) throw new InvalidOperationException(value);
            // Numbers are written back in invariant form, so DataTable.Compute always sees a dot
            // as the decimal separator.
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
                return d.ToString(CultureInfo.InvariantCulture);
            if (m.Length == expr.Length) text = value;
            return "0";
        });
        // An empty text falls through to arithmetic. A lone reference to an empty cell is replaced
        // by "0", so the result is "0".
        if (!string.IsNullOrEmpty(text)) return text;

        // DataTable.Compute evaluates what remains, e.g. "1000*1.2" gives 1200. An invalid
        // expression throws, and EvaluateCell turns that into "#ERR!".
        var dt = new DataTable();
        var result = dt.Compute(refExpr, string.Empty);
        // An infinite or NaN result is reported as a division by zero, which EvaluateCell returns
        // as "#DIV/0!".
        if (result is double d && (double.IsInfinity(d) || double.IsNaN(d)))
            throw new DivideByZeroException();
        return Convert.ToString(result, CultureInfo.InvariantCulture) ?? "0";
    }

    /// <summary>Argument text whose parentheses are balanced.</summary>
    private const string BalancedArgs = @"((?>[^()]+|\((?<open>)|\)(?<-open>))*(?(open)(?!)))";

    /// <summary>
    /// Splits only at commas or semicolons outside parentheses, so "SI(A1&gt;1,2,3);B1" gives
    /// "SI(A1&gt;1,2,3)" and "B1". Items are trimmed. A final empty item is dropped, so "A1," gives
    /// only "A1", and empty input gives an empty list.
    /// </summary>
    private static List<string> SplitArgs(string raw)
    {
        var items = new List<string>();
        int depth = 0;
        var current = new StringBuilder();
        foreach (var ch in raw)
        {
            if (ch == '(') depth++;
            else if (ch == ')') depth--;
            if ((ch == ',' || ch == ';') && depth == 0)
            {
                items.Add(current.ToString().Trim());
                current.Clear();
                continue;
            }
            current.Append(ch);
        }
        if (current.Length > 0) items.Add(current.ToString().Trim());
        return items;
    }

    /// <summary>
    /// Collects numbers from ranges, single references and numeric literals. Cells that do not
    /// parse as numbers are skipped, and any other argument, such as "A1*2", adds nothing.
    /// References are read from the current sheet.
    /// </summary>
    private static List<double> ExpandNumericValues(CalcWorkbook wb, CalcSheet sheet, List<string> args, HashSet<string> visiting)
    {
        var values = new List<double>();
        foreach (var arg in args)
        {
            if (arg.Contains(':'))
            {
                foreach (var addr in ExpandRange(arg))
                {
                    var v = EvaluateCell(wb, sheet, addr, visiting);
                    if (double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)) values.Add(d);
                }
                continue;
            }
            if (Regex.IsMatch(arg, @"^[A-Z]+[0-9]+$", RegexOptions.IgnoreCase))
            {
                var cellValue = EvaluateCell(wb, sheet, arg, visiting);
                if (double.TryParse(cellValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)) values.Add(d);
                continue;
            }
            if (double.TryParse(arg, NumberStyles.Any, CultureInfo.InvariantCulture, out var direct)) values.Add(direct);
        }
        return values;
    }

    /// <summary>
    /// The corners may be given in any order, and cells come out row by row. For example, "B2:A1"
    /// gives A1, B1, A2, B2. Text that does not split into exactly two parts gives no cells.
    /// </summary>
    private static IEnumerable<string> ExpandRange(string range)
    {
        var parts = range.Split(':');
        if (parts.Length != 2) yield break;
        var (c1, r1) = ParseAddress(parts[0]);
        var (c2, r2) = ParseAddress(parts[1]);
        var cMin = Math.Min(c1, c2); var cMax = Math.Max(c1, c2);
        var rMin = Math.Min(r1, r2); var rMax = Math.Max(r1, r2);
        for (int r = rMin; r <= rMax; r++)
            for (int c = cMin; c <= cMax; c++)
                yield return $"{ColToName(c)}{r}";
    }

    /// <summary>
    /// Reads letters as a base-26 number with no zero digit, so "AB12" gives col 1*26+2 = 28 and
    /// row 12. Text that is not an address gives (1, 1).
    /// </summary>
    private static (int col, int row) ParseAddress(string addr)
    {
        var m = Regex.Match(addr.Trim().ToUpperInvariant(), @"^([A-Z]+)([0-9]+)$");
        if (!m.Success) return (1, 1);
        int col = 0;
        foreach (var ch in m.Groups[1].Value)
            col = col * 26 + (ch - 'A' + 1);
        return (col, int.Parse(m.Groups[2].Value));
    }

    /// <summary>
    /// Does the reverse of ParseAddress. For 28: 27%26 = 1 gives 'B', 27/26 = 1; then 0%26 gives
    /// 'A', so the result is "AB". Zero or a negative column gives an empty string.
    /// </summary>
    private static string ColToName(int col)
    {
        var s = new StringBuilder();
        while (col > 0)
        {
            col--;
            s.Insert(0, (char)('A' + col % 26));
            col /= 26;
        }
        return s.ToString();
    }

    private static double SumRange(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v) => ExpandNumericValues(wb, s, args, v).Sum();
    /// <summary>
    /// When no numeric value is found, average, minimum and maximum all give 0 instead of throwing.
    /// </summary>
    private static double AverageRange(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v) { var vals = ExpandNumericValues(wb, s, args, v); return vals.Count == 0 ? 0 : vals.Average(); }
    private static double MinRange(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v) { var vals = ExpandNumericValues(wb, s, args, v); return vals.Count == 0 ? 0 : vals.Min(); }
    private static double MaxRange(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v) { var vals = ExpandNumericValues(wb, s, args, v); return vals.Count == 0 ? 0 : vals.Max(); }
    private static int CountRange(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v) => ExpandNumericValues(wb, s, args, v).Count;

    /// <summary>
    /// The value may be any expression, but the digit count must be a plain integer literal.
    /// Math.Round rounds midpoints to even by default, so ROUND(2.5) gives 2. A value that is not a
    /// number throws, which the cell turns into "#ERR!".
    /// </summary>
    private static string EvalRound(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v)
    {
        var value = double.Parse(EvaluateExpression(wb, s, args[0], v), CultureInfo.InvariantCulture);
        var digits = args.Count > 1 ? int.Parse(args[1]) : 0;
        return Math.Round(value, digits).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits the condition at the first operator. The alternation tries "&gt;=" before "&gt;", so
    /// "A1&gt;=10" gives "A1", "&gt;=" and "10". Numbers are compared within 1e-9 for "=" and
    /// "&lt;&gt;". Otherwise only "=" can hold, comparing text without quotes and ignoring case. A
    /// condition with no operator counts as false.
    /// </summary>
    private static string EvalIf(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v)
    {
        if (args.Count < 3) return "#ERR!";
        var condMatch = Regex.Match(args[0], @"^(.+?)(>=|<=|<>|=|>|<)(.+)$");
        bool result = false;
        if (condMatch.Success)
        {
            var left = EvaluateExpression(wb, s, condMatch.Groups[1].Value.Trim(), v);
            var op = condMatch.Groups[2].Value;
            var right = EvaluateExpression(wb, s, condMatch.Groups[3].Value.Trim(), v);
            if (double.TryParse(left, NumberStyles.Any, CultureInfo.InvariantCulture, out var l) &&
                double.TryParse(right, NumberStyles.Any, CultureInfo.InvariantCulture, out var r))
            {
                result = op switch
                {
                    ">" => l > r,
                    "<" => l < r,
                    ">=" => l >= r,
                    "<=" => l <= r,
                    "=" => Math.Abs(l - r) < 1e-9,
                    "<>" => Math.Abs(l - r) >= 1e-9,
                    _ => false
                };
            }
            else
            {
                result = op == "=" && string.Equals(left.Trim('"'), right.Trim('"'), StringComparison.OrdinalIgnoreCase);
            }
        }
        // The chosen branch is evaluated, so a quoted text loses its quotes and a reference or
        // arithmetic gives its value.
        return EvaluateExpression(wb, s, result ? args[1] : args[2], v);
    }

    /// <summary>
    /// The criterion is literal text with its quotes removed, compared to each cell value ignoring
    /// case, so NB.SI(A1:A3;"oui") counts the cells holding Oui or OUI. Operators in the criterion
    /// are not interpreted.
    /// </summary>
    private static string EvalCountIf(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v)
    {
        if (args.Count < 2) return "#ERR!";
        var expected = args[1].Trim('"');
        int count = 0;
        foreach (var addr in ExpandRange(args[0]))
        {
            var value = EvaluateCell(wb, s, addr, v);
            if (string.Equals(value, expected, StringComparison.OrdinalIgnoreCase)) count++;
        }
        return count.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Criteria and sum cells are paired by position, and the shorter list sets the bound. Without
    /// a third argument, the matching criteria cells themselves are summed.
    /// </summary>
    private static string EvalSumIf(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v)
    {
        if (args.Count < 2) return "#ERR!";
        var criteriaRange = ExpandRange(args[0]).ToList();
        var sumRange = args.Count >= 3 ? ExpandRange(args[2]).ToList() : criteriaRange;
        var expected = args[1].Trim('"');
        double sum = 0;
        for (int i = 0; i < Math.Min(criteriaRange.Count, sumRange.Count); i++)
        {
            if (!string.Equals(EvaluateCell(wb, s, criteriaRange[i], v), expected, StringComparison.OrdinalIgnoreCase)) continue;
            if (double.TryParse(EvaluateCell(wb, s, sumRange[i], v), NumberStyles.Any, CultureInfo.InvariantCulture, out var d)) sum += d;
        }
        return sum.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Scans the first column of the range from top to bottom and returns the first match, taken
    /// from colIndex-1 columns to the right. Only the end row of the second corner is used; its
    /// column is not. A colIndex of 1 returns the key column itself. No match gives "#N/A".
    /// </summary>
    private static string EvalVLookup(CalcWorkbook wb, CalcSheet s, List<string> args, HashSet<string> v)
    {
        if (args.Count < 3) return "#ERR!";
        var search = EvaluateExpression(wb, s, args[0], v).Trim('"');
        var range = args[1].Split(':');
        if (range.Length != 2) return "#REF!";
        var (startCol, startRow) = ParseAddress(range[0]);
        var (_, endRow) = ParseAddress(range[1]);
        var colIndex = int.Parse(args[2]);
        for (int row = startRow; row <= endRow; row++)
        {
            var candidate = EvaluateCell(wb, s, ColToName(startCol) + row, v);
            if (!string.Equals(candidate, search, StringComparison.OrdinalIgnoreCase)) continue;
            return EvaluateCell(wb, s, ColToName(startCol + colIndex - 1) + row, v);
        }
        return "#N/A";
    }

    /// <summary>
    /// Recalculates first, so each formula cell can store its current result next to the formula.
    /// </summary>
    public static void SaveXlsx(CalcWorkbook wb, string path)
    {
        Recalculate(wb);
        using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var workbookPart = doc.AddWorkbookPart();
        workbookPart.Workbook = new Workbook();
        var sheets = workbookPart.Workbook.AppendChild(new Sheets());
        uint sheetId = 1;
        foreach (var cs in wb.Sheets)
        {
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            // Rows go out in ascending order and cells in column order, the order SpreadsheetML
            // expects.
            foreach (var group in cs.RawCells.GroupBy(kv => ParseAddress(kv.Key).row).OrderBy(g => g.Key))
            {
                var row = new Row { RowIndex = (uint)group.Key };
                foreach (var cell in group.OrderBy(kv => ParseAddress(kv.Key).col))
                {
                    var c = new Cell { CellReference = cell.Key };
                    if (cell.Value.StartsWith("="))
                    {
                        // The formula is stored without its leading "=", and its cached value is
                        // typed as a string even when it is numeric.
                        c.CellFormula = new CellFormula(cell.Value[1..]);
                        c.DataType = CellValues.String;
                        c.CellValue = new CellValue(cs.GetComputed(cell.Key));
                    }
                    else if (double.TryParse(cell.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                    {
                        c.DataType = CellValues.Number;
                        c.CellValue = new CellValue(cell.Value);
                    }
                    else
                    {
                        // Text is written inline, so no shared string table is created.
                        c.DataType = CellValues.InlineString;
                        c.InlineString = new InlineString(new Text(cell.Value));
                    }
                    row.Append(c);
                }
                sheetData.Append(row);
            }
            // Sheet ids are numbered from 1 in the workbook's sheet order.
            sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = cs.Name });
        }
        workbookPart.Workbook.Save();
        // The path is recorded only after a successful save.
        wb.FilePath = path;
    }

    /// <summary>
    /// The path goes to SecurityGuard.ValidateZipArchiveSafety before the package is opened. The
    /// default sheets are cleared so that the workbook holds only the file's sheets, and the cells
    /// are recalculated once everything is read.
    /// </summary>
    public static CalcWorkbook OpenXlsx(string path)
    {
        SecurityGuard.ValidateZipArchiveSafety(path);
        var wb = new CalcWorkbook { Title = Path.GetFileNameWithoutExtension(path), FilePath = path };
        wb.Sheets.Clear();
        using var doc = SpreadsheetDocument.Open(path, false);
        var workbookPart = doc.WorkbookPart!;
        var sst = workbookPart.SharedStringTablePart?.SharedStringTable;
        foreach (var sheetRef in workbookPart.Workbook!.Descendants<Sheet>())
        {
            var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheetRef.Id!);
            var cs = new CalcSheet { Name = sheetRef.Name?.Value ?? "Feuille" };
            var shared = new Dictionary<uint, (string Address, string Formula)>();
            foreach (var cell in worksheetPart.Worksheet!.Descendants<Cell>())
            {
                var address = cell.CellReference?.Value;
                if (string.IsNullOrEmpty(address)) continue;
                string text = string.Empty;
                if (cell.CellFormula != null)
                {
                    text = "=" + cell.CellFormula.Text;
                    // A shared formula's text stands only in its first cell; the others hold its
                    // index and take that text with the references moved by their offset.
                    if (cell.CellFormula.FormulaType?.Value == CellFormulaValues.Shared && cell.CellFormula.SharedIndex?.Value is uint si)
                    {
                        // A cell that holds formula text records it as the master for its index.
                        // Later cells with the same index copy it. This depends on document order:
                        // a follower met before its master keeps only "=".
                        if (cell.CellFormula.Text.Length > 0) shared[si] = (address, cell.CellFormula.Text);
                        else if (shared.TryGetValue(si, out var first)) text = "=" + MoveReferences(first.Formula, first.Address, address);
                    }
                }
                else if (cell.DataType?.Value == CellValues.SharedString && sst != null && int.TryParse(cell.CellValue?.Text, out var idx))
                    text = sst.ElementAt(idx).InnerText;
                else if (cell.InlineString != null) text = cell.InlineString.InnerText;
                else text = cell.CellValue?.Text ?? string.Empty;
                cs.SetCell(address, text);
            }
            wb.Sheets.Add(cs);
        }
        Recalculate(wb);
        return wb;
    }

    /// <summary>
    /// Moves each relative reference of a formula written for cell "from" so that it fits cell
    /// "to". A part marked with $ stays as it is.
    /// </summary>
    private static string MoveReferences(string formula, string from, string to)
    {
        var (c1, r1) = ParseAddress(from);
        var (c2, r2) = ParseAddress(to);
        return Regex.Replace(formula, @"(?<![A-Za-z0-9_])(\$?)([A-Z]+)(\$?)([0-9]+)(?![A-Za-z0-9_!(])", m =>
        {
            var (c, r) = ParseAddress(m.Groups[2].Value + m.Groups[4].Value);
            return m.Groups[1].Value + (m.Groups[1].Length > 0 ? m.Groups[2].Value : ColToName(c + c2 - c1))
                + m.Groups[3].Value + (m.Groups[3].Length > 0 ? m.Groups[4].Value : (r + r2 - r1).ToString(CultureInfo.InvariantCulture));
        });
    }

    /// <summary>
    /// Writes the grid from A1 to the largest row and column among the raw cells. An empty sheet
    /// gives a single empty cell. No recalculation happens here, so Recalculate must run first for
    /// current values. A value containing a comma is quoted, with its quotes doubled.
    /// </summary>
    public static void ExportCsv(CalcSheet sheet, string path)
    {
        var maxRow = sheet.RawCells.Keys.Select(k => ParseAddress(k).row).DefaultIfEmpty(1).Max();
        var maxCol = sheet.RawCells.Keys.Select(k => ParseAddress(k).col).DefaultIfEmpty(1).Max();
        var sb = new StringBuilder();
        for (int r = 1; r <= maxRow; r++)
        {
            var cells = new List<string>();
            for (int c = 1; c <= maxCol; c++)
            {
                var val = sheet.GetComputed($"{ColToName(c)}{r}");
                cells.Add(val.Contains(',') ? $"\"{val.Replace("\"", "\"\"")}\"" : val);
            }
            sb.AppendLine(string.Join(",", cells));
        }
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// Writes one "address: value" line per computed cell, with a bold heading for each sheet.
    /// Addresses are sorted as text, so A10 comes before A2. A new page starts when y passes 40
    /// points above the bottom edge.
    /// </summary>
    public static void ExportPdf(CalcWorkbook wb, string pdfPath)
    {
        Recalculate(wb);
        using var doc = new PdfDocument();
        doc.Info.Title = wb.Title;
        doc.Info.Author = "D.LAMBERT";
        var page = doc.AddPage();
        page.Size = PdfSharpCore.PageSize.A4;
        var gfx = XGraphics.FromPdfPage(page);
        var font = new XFont("Arial", 10, XFontStyle.Regular);
        double y = 40;
        foreach (var sheet in wb.Sheets)
        {
            gfx.DrawString($"Feuille : {sheet.Name}", new XFont("Arial", 12, XFontStyle.Bold), XBrushes.DarkGreen, 40, y);
            y += 22;
            foreach (var kv in sheet.ComputedCells.OrderBy(k => k.Key))
            {
                gfx.DrawString($"{kv.Key}: {kv.Value}", font, XBrushes.Black, 40, y);
                y += 16;
                if (y > page.Height - 40)
                {
                    page = doc.AddPage();
                    gfx = XGraphics.FromPdfPage(page);
                    y = 40;
                }
            }
        }
        doc.Save(pdfPath);
    }

    /// <summary>
    /// Each template writes into wb.Sheets[0], so the workbook needs at least one sheet. A new
    /// dictionary is built on each call. The templates set raw values only, so formulas such as B2
    /// "=B1*1.2" show 1200 only after Recalculate.
    /// </summary>
    public static Dictionary<string, Action<CalcWorkbook>> GetTemplates() => new()
    {
        ["Budget familial"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "Poste"); s.SetCell("B1", "Montant"); s.SetCell("A2", "Loyer"); s.SetCell("B2", "800"); s.SetCell("A3", "Courses"); s.SetCell("B3", "450"); s.SetCell("A4", "Total"); s.SetCell("B4", "=SOMME(B2:B3)"); },
        ["Suivi des dépenses"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "Date"); s.SetCell("B1", "Catégorie"); s.SetCell("C1", "Montant"); s.SetCell("C2", "120"); s.SetCell("C3", "=SOMME(C2:C2)"); },
        ["Gestion de stock"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "Produit"); s.SetCell("B1", "Quantité"); s.SetCell("A2", "Article A"); s.SetCell("B2", "50"); },
        ["Facturation"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "HT"); s.SetCell("B1", "1000"); s.SetCell("A2", "TTC"); s.SetCell("B2", "=B1*1.2"); },
        ["Suivi commercial"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "Client"); s.SetCell("B1", "CA"); s.SetCell("B2", "2500"); },
        ["Planning"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "Tâche"); s.SetCell("B1", "Statut"); s.SetCell("A2", "Lancement"); s.SetCell("B2", "En cours"); },
        ["Calcul de TVA"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "HT"); s.SetCell("B1", "100"); s.SetCell("A2", "TVA 20%"); s.SetCell("B2", "=B1*0.2"); },
        ["Tableau de bord financier"] = wb => { var s = wb.Sheets[0]; s.SetCell("A1", "Revenus"); s.SetCell("B1", "5000"); s.SetCell("A2", "Charges"); s.SetCell("B2", "2200"); s.SetCell("A3", "Résultat"); s.SetCell("B3", "=B1-B2"); }
    };
}
