// Stands in for Spire.Xls (not served): the workbook members the controllers call. NPOI reads and
// writes the .xlsx/.xls; a PDF, or a save in the other of the two formats, is converted from NPOI's
// output by LibreOffice (Debian's libreoffice-calc-nogui, `soffice` on the PATH).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using NPOI.OpenXml4Net.OPC;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Spire.Xls
{
    public enum ExcelVersion { Version2013 }
    public enum FileFormat { Version97to2003, PDF }

    public class Workbook
    {
        IWorkbook book;
        string file;
        // The .xlsx's VML drawings as loaded, by part name: they hold the form check boxes, which NPOI
        // mangles when it writes them again, so these copies replace NPOI's on every save.
        readonly Dictionary<string, XmlDocument> vml = new Dictionary<string, XmlDocument>();

        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        // A new workbook holds one empty sheet.
        public Workbook()
        {
            book = new XSSFWorkbook();
            Worksheets.Add(new Worksheet(book.CreateSheet("Sheet1")));
        }

        public Worksheet CreateEmptySheet(string name)
        {
            Prune();
            var sheet = new Worksheet(book.CreateSheet(name));
            Worksheets.Add(sheet);
            return sheet;
        }

        public void LoadFromFile(string fileName)
        {
            file = fileName;
            LoadFromStream(new MemoryStream(File.ReadAllBytes(fileName)));
        }

        public void LoadFromStream(Stream stream)
        {
            book = WorkbookFactory.Create(stream);
            Worksheets.Clear();
            vml.Clear();
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                var sheet = new Worksheet(book.GetSheetAt(i));
                Worksheets.Add(sheet);
                if (!(book is XSSFWorkbook)) continue;
                foreach (var part in ((XSSFSheet)book.GetSheetAt(i)).GetRelations())
                {
                    var pp = part.GetPackagePart();
                    if (!pp.PartName.Name.EndsWith(".vml")) continue;
                    var doc = new XmlDocument();
                    doc.LoadXml(new StreamReader(pp.GetInputStream()).ReadToEnd().Replace("<br>", "<br/>"));
                    vml[pp.PartName.Name] = doc;
                    foreach (XmlElement data in doc.GetElementsByTagName("ClientData", Core.CheckBox.X))
                        if (data.GetAttribute("ObjectType") == "Checkbox") sheet.CheckBoxes.Add(new Core.CheckBox(data));
                }
            }
        }

        public void Save() => Write(file, null);
        public void SaveToFile(string fileName, ExcelVersion version) => Write(fileName, "xlsx");
        public void SaveToFile(string fileName, FileFormat fileFormat) => Write(fileName, fileFormat == FileFormat.PDF ? "pdf" : "xls");

        void Write(string path, string ext)
        {
            string own = book is XSSFWorkbook ? "xlsx" : "xls";
            if (ext == null || ext == own) { File.WriteAllBytes(path, Bytes()); return; }
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(Path.Combine(dir, "book." + own), Bytes());
                var args = $"-env:UserInstallation=file://{dir}/profile --headless --convert-to {ext} --outdir \"{dir}\" \"{dir}/book.{own}\"";
                using (var p = Process.Start(new ProcessStartInfo("soffice", args) { UseShellExecute = false }))
                    p.WaitForExit();
                File.Copy(Path.Combine(dir, "book." + ext), path, true);
            }
            finally { Directory.Delete(dir, true); }
        }

        // Sheets taken out of Worksheets (Worksheets.Clear()) leave the workbook.
        void Prune()
        {
            for (int i = book.NumberOfSheets - 1; i >= 0; i--)
                if (!Worksheets.Exists(w => w.Sheet == book.GetSheetAt(i))) book.RemoveSheetAt(i);
        }

        byte[] Bytes()
        {
            Prune();
            var ms = new MemoryStream();
            book.Write(ms);
            if (vml.Count == 0) return ms.ToArray();
            var pkg = OPCPackage.Open(new MemoryStream(ms.ToArray()));
            foreach (var kv in vml)
                using (var s = pkg.GetPart(PackagingUriHelper.CreatePartName(kv.Key)).GetOutputStream())
                    kv.Value.Save(s);
            ms = new MemoryStream();
            pkg.Save(ms);
            return ms.ToArray();
        }
    }
}
