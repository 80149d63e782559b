using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using Spire.Xls;

namespace EMSPR.Common
{
    /// <summary>
    /// Reads uploaded Excel sheets into tables (first row = column names) and writes tables to
    /// Excel files; exports go under the folder Export of the web root and their path is returned.
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// The sheet at sheetIndex of the uploaded file; sheetName is the callers' message of what
        /// went wrong while reading, which the uploads reject or report: a read that succeeds leaves it.
        /// </summary>
        public DataTable GetExcelData(HttpPostedFile file, int sheetIndex, ref string sheetName)
        {
            Workbook book = new Workbook();
            book.LoadFromStream(file.InputStream);
            return book.Worksheets[sheetIndex].ExportDataTable();
        }

        public DataTable GetExcelDataShiptoUpload(HttpPostedFile file, int sheetIndex, out string sheetName)
        {
            sheetName = null;
            return GetExcelData(file, sheetIndex, ref sheetName);
        }

        /// <summary>
        /// Gives the columns, by position, the comma-separated names; extra names are ignored.
        /// </summary>
        public void RenameTable(DataTable table, string columnNames)
        {
            string[] names = columnNames.Split(',');
            for (int i = 0; i < names.Length && i < table.Columns.Count; i++)
                table.Columns[i].ColumnName = names[i];
        }

        public string ExportExport(string fileName, DataTable table)
        {
            return ExportToFile(ExportPath(fileName), table);
        }

        /// <summary>
        /// One sheet per table of set, named by sheetNames in the same order.
        /// </summary>
        public string ExportExport(string fileName, DataSet set, List<string> sheetNames)
        {
            Workbook book = new Workbook();
            book.Worksheets.Clear();
            for (int i = 0; i < set.Tables.Count; i++)
                book.CreateEmptySheet(sheetNames[i]).InsertDataTable(set.Tables[i], true, 1, 1);
            return Save(book, ExportPath(fileName));
        }

        /// <summary>
        /// The export of a module's list as the given role sees it; the sheet is named by the
        /// document number.
        /// </summary>
        public string ExportByRole(string fileName, DataTable table, string module, string role, string number)
        {
            return Export(Path.Combine(module, role, fileName), table, number);
        }

        /// <summary>
        /// The export of a document in the given status; an empty sheetName keeps "Sheet1".
        /// </summary>
        public string ExportByStatus(string fileName, DataTable table, string module, string status, string sheetName)
        {
            return Export(Path.Combine(module, status, fileName), table, string.IsNullOrEmpty(sheetName) ? "Sheet1" : sheetName);
        }

        /// <summary>
        /// Fills the template Template/{module}/{template} of the web root (its formats and
        /// validations kept) with the table from its first cell; without it, a plain workbook.
        /// </summary>
        public string ExportTemplate(string fileName, DataTable table, string module, string template)
        {
            string templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", module, template);
            if (!File.Exists(templatePath)) return Export(Path.Combine(module, fileName), table, "Sheet1");
            Workbook book = new Workbook();
            book.LoadFromFile(templatePath);
            book.Worksheets[0].InsertDataTable(table, true, 1, 1);
            return Save(book, ExportPath(Path.Combine(module, fileName)));
        }

        /// <summary>
        /// Writes the table to path (.xls as Excel 97-2003, else .xlsx) and returns path.
        /// </summary>
        public string ExportToFile(string path, DataTable table)
        {
            return Export(path, table, "Sheet1", false);
        }

        private string Export(string fileName, DataTable table, string sheetName, bool underExport = true)
        {
            Workbook book = new Workbook();
            book.Worksheets.Clear();
            book.CreateEmptySheet(sheetName).InsertDataTable(table, true, 1, 1);
            return Save(book, underExport ? ExportPath(fileName) : fileName);
        }

        private static string ExportPath(string fileName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Export", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        private static string Save(Workbook book, string path)
        {
            if (path.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                book.SaveToFile(path, FileFormat.Version97to2003);
            else
                book.SaveToFile(path, ExcelVersion.Version2013);
            return path;
        }
    }
}
