using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.OpenXml4Net.OPC;
using Spire.Xls;
using Xunit;

// The spreadsheet stand-in (stubs/Spire) as OrderVCBController fills its templates: a copy of an
// .xlsx with form check boxes is loaded, filled, saved, loaded again and saved as .xls and PDF.
public class SpireStandInTests : System.IDisposable
{
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    string Template()
    {
        var fixture = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Fixtures", "CheckBoxes.xlsx");
        var file = Path.Combine(dir, "final.xlsx");
        File.Copy(fixture, file);
        return file;
    }

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void FilledTemplateKeepsValuesAndTickedBox()
    {
        var file = Template();
        var book = new Workbook();
        book.LoadFromFile(file);
        var sheet = book.Worksheets[0];
        sheet[5, 5].Value = "P-0012";
        sheet[6, 2].NumberValue = 5;
        sheet[6, 2].NumberFormat = "\"数量\"    0";
        foreach (var box in sheet.CheckBoxes)
            if (box.Text == "非标准") box.CheckState = CheckState.Checked;
        book.Save();

        var again = new Workbook();
        again.LoadFromFile(file);
        again.Worksheets[0][1, 1].Value += " / more";
        Assert.Equal("Header / more", again.Worksheets[0][1, 1].Value);
        Assert.Equal("P-0012", again.Worksheets[0][5, 5].Text);
        Assert.Equal("5", again.Worksheets[0][6, 2].Value);
        var pkg = OPCPackage.Open(file, PackageAccess.READ);
        var vml = new StreamReader(pkg.GetPart(PackagingUriHelper.CreatePartName("/xl/drawings/vmlDrawing1.vml")).GetInputStream()).ReadToEnd();
        pkg.Revert();
        Assert.Single(Regex.Matches(vml, "<x:Checked>1</x:Checked>"));
        Assert.True(vml.IndexOf("非标准") < vml.IndexOf("<x:Checked>"));
    }

    [Fact]
    public void SavesAsXlsAndPdf()
    {
        var book = new Workbook();
        book.LoadFromFile(Template());
        book.Worksheets[0][3, 8].Value = "Project A";
        book.SaveToFile(Path.Combine(dir, "P1.xlsx"), FileFormat.Version97to2003);
        book.SaveToFile(Path.Combine(dir, "P1.pdf"), FileFormat.PDF);

        var xls = new Workbook();
        xls.LoadFromFile(Path.Combine(dir, "P1.xlsx"));
        Assert.Equal("Project A", xls.Worksheets[0][3, 8].Value);
        Assert.Equal("Header", xls.Worksheets[0][1, 1].Text);
        Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, File.ReadAllBytes(Path.Combine(dir, "P1.xlsx")).Take(4));
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(dir, "P1.pdf")));
    }
}
