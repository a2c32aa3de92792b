/*
 * Checks the spreadsheet engine end to end: workbooks are built in memory, recalculated, saved to
 * and reopened from xlsx, exported to CSV and PDF, or filled from a template. GetRaw returns the
 * stored input text, while GetComputed returns the result as a string, so every check compares
 * text such as "60" or "#DIV/0!". Formulas use semicolons between arguments, and sheet references
 * take the form Feuille2!A1.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Solneza.Office.Core;

namespace Solneza.Office.Tests;

public class CalcTests : TempFolder
{
    /// <summary>
    /// Writes each (address, raw text) pair into the first sheet of a fresh workbook, so one call
    /// sets up a whole grid of inputs and formulas.
    /// </summary>
    private static CalcWorkbook Workbook(params (string Address, string Value)[] cells)
    {
        var wb = CalcEngine.CreateNew();
        foreach (var (address, value) in cells)
            wb.Sheets[0].SetCell(address, value);
        return wb;
    }

    [Fact]
    public void Recalculate_ComputesFunctionsAndSheetReferences()
    {
        // With A1:A3 = 10, 20, 30, SOMME gives 60 and MOYENNE gives 20. NB counts only the three
        // numbers among the six cells. SOMME.SI with "X" still matches the two "x" rows, giving 10
        // + 30 = 40. B14 adds 30 + 50 = 80.
        var wb = Workbook(("A1", "10"), ("A2", "20"), ("A3", "30"),
            ("C1", "x"), ("C2", "y"), ("C3", "x"), ("D1", "un"), ("D2", "deux"),
            ("B1", "=SOMME(A1:A3)"), ("B2", "=MOYENNE(A1:A3)"), ("B3", "=MIN(A1;A2;A3)"),
            ("B4", "=MAX(A1:A3)"), ("B5", "=NB(A1:A3;C1:C3)"), ("B6", "=SI(A1>5;\"grand\";\"petit\")"),
            ("B7", "=SI(A1<=5;\"grand\";\"petit\")"), ("B8", "=NB.SI(C1:C3;\"x\")"),
            ("B9", "=SOMME.SI(C1:C3;\"X\";A1:A3)"), ("B10", "=RECHERCHEV(\"y\";C1:D3;2)"),
            ("B11", "=ARRONDI(3.14159;2)"), ("B12", "=Feuille2!A1*2"), ("B13", "=A1+A1"),
            ("B14", "=SOMME(A1:A2)+SOMME(A2:A3)"), ("B15", "=SI(A1>5;A2*2;A3)"),
            ("B16", "=SI(C1=\"x\";\"oui\";\"non\")"), ("B17", "=RECHERCHEV(C2;C1:D3;2)"));
        // Feuille2!A1 holds =5+2, so B12 expects 7 * 2 = 14, and the second sheet's own value of 7
        // is checked as well.
        wb.GetOrAddSheet("Feuille2").SetCell("A1", "=5+2");

        CalcEngine.Recalculate(wb);

        var s = wb.Sheets[0];
        // Numbers come back in plain form with a dot as decimal separator: for example,
        // ARRONDI(3.14159;2) gives "3.14".
        string[] expected = ["60", "20", "10", "30", "3", "grand", "petit", "2", "40", "deux", "3.14", "14", "20", "80", "40", "oui", "deux"];
        Assert.Equal(expected, Enumerable.Range(1, 17).Select(r => s.GetComputed("B" + r)));
        Assert.Equal("7", wb.Sheets[1].GetComputed("A1"));
    }

    [Fact]
    public void Recalculate_ReportsErrorCodesAndPassesThemOn()
    {
        // A1 divides by zero, A2 and A3 refer to each other, and A4 calls an unknown function. A6,
        // A7 and A8 build on those cells and must pass the same error code on instead of
        // computing.
        var wb = Workbook(("A1", "=1/0"), ("A2", "=A3"), ("A3", "=A2"), ("A4", "=INCONNU(1)"),
            ("A5", "=RECHERCHEV(\"z\";C1:D2;2)"), ("A6", "=A1+1"), ("A7", "=A4*2"), ("A8", "=A2+1"),
            ("A9", "=1.5/0"));

        CalcEngine.Recalculate(wb);

        var s = wb.Sheets[0];
        Assert.Equal(["#DIV/0!", "#CIRC!", "#CIRC!", "#NAME?", "#N/A", "#DIV/0!", "#NAME?", "#CIRC!", "#DIV/0!"],
            Enumerable.Range(1, 9).Select(r => s.GetComputed("A" + r)));
    }

    [Fact]
    public void SaveThenOpenXlsx_KeepsSheetsFormulasAndValues()
    {
        var wb = Workbook(("A1", "5"), ("A2", "=A1*2"), ("B1", "texte"));
        wb.GetOrAddSheet("Feuille2").SetCell("C3", "7");
        CalcEngine.SaveXlsx(wb, PathOf("c.xlsx"));

        var opened = CalcEngine.OpenXlsx(PathOf("c.xlsx"));
        Assert.Equal(["Feuille1", "Feuille2"], opened.Sheets.Select(s => s.Name));
        Assert.Equal("=A1*2", opened.Sheets[0].GetRaw("A2"));
        Assert.Equal("10", opened.Sheets[0].GetComputed("A2"));
        Assert.Equal("texte", opened.Sheets[0].GetComputed("B1"));
        Assert.Equal("7", opened.Sheets[1].GetRaw("C3"));
    }

    [Fact]
    public void OpenXlsx_MovesSharedFormulaToEachCell()
    {
        // B2 gets a dummy formula only so that the saved sheet holds a second CellFormula element
        // to rewrite below.
        CalcEngine.SaveXlsx(Workbook(("A1", "5"), ("B1", "7"), ("A2", "=A1*2"), ("B2", "=0")), PathOf("s.xlsx"));
        using (var doc = SpreadsheetDocument.Open(PathOf("s.xlsx"), true))
        {
            var formulas = doc.WorkbookPart!.WorksheetParts.Single().Worksheet!.Descendants<CellFormula>().ToList();
            // Turns the two formulas into one shared group: the A2 formula becomes the master over
            // A2:B2, and B2 becomes a child with empty text. The editable document writes these
            // changes back when it is disposed. Opening must then shift A1*2 one column to B1*2
            // and compute 7 * 2 = 14.
            formulas[0].FormulaType = CellFormulaValues.Shared; formulas[0].SharedIndex = 0; formulas[0].Reference = "A2:B2";
            formulas[1].FormulaType = CellFormulaValues.Shared; formulas[1].SharedIndex = 0; formulas[1].Text = "";
        }

        var sheet = CalcEngine.OpenXlsx(PathOf("s.xlsx")).Sheets[0];
        Assert.Equal(("=B1*2", "14"), (sheet.GetRaw("B2"), sheet.GetComputed("B2")));
    }

    [Fact]
    public void ExportCsv_QuotesCommasAndFillsGaps()
    {
        // A1 holds a comma and quotes, so its CSV field is quoted with the inner quotes doubled.
        // C2 sits two columns to the right, so both rows are padded to three fields. Recalculate
        // runs first so that the export shows 6 for =2*3.
        var wb = Workbook(("A1", "a,\"b\""), ("C2", "=2*3"));
        CalcEngine.Recalculate(wb);
        CalcEngine.ExportCsv(wb.Sheets[0], PathOf("c.csv"));
        Assert.Equal(["\"a,\"\"b\"\"\",,", ",,6"], File.ReadAllLines(PathOf("c.csv")));
    }

    [Fact]
    public void ExportPdf_WritesReadablePdf()
    {
        CalcEngine.ExportPdf(Workbook(("A1", "1"), ("A2", "=A1+1")), PathOf("c.pdf"));
        Assert.Equal(1, PdfEngine.GetPageCount(PathOf("c.pdf")));
    }

    [Fact]
    public void Template_ComputesOnNewWorkbook()
    {
        // Recalculate runs after the template has been applied, so B4 is read as a computed value,
        // expected to be 1250.
        var wb = CalcEngine.CreateNew("Budget familial");
        CalcEngine.GetTemplates()["Budget familial"](wb);
        CalcEngine.Recalculate(wb);
        Assert.Equal("1250", wb.Sheets[0].GetComputed("B4"));
    }
}
