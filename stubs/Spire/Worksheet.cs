// Stands in for Spire.Xls (not served): the sheet, cell, footer and check-box members the
// controllers call, handing the work to NPOI (check boxes: the form controls in the VML drawing).
using System.Collections.Generic;
using System.Data;
using System.Xml;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Spire.Xls.Core;
using Spire.Xls.Core.Spreadsheet.Collections;

namespace Spire.Xls
{
    public enum CheckState { Unchecked, Checked }

    public class Worksheet
    {
        readonly ISheet sheet;
        internal Worksheet(ISheet sheet) { this.sheet = sheet; PageSetup = new PageSetup(sheet.Footer); }
        internal ISheet Sheet => sheet;
        public string Name => sheet.SheetName;

        // The used rows as a table: the first row names the columns, cells come as text.
        public DataTable ExportDataTable()
        {
            var table = new DataTable();
            var fmt = new DataFormatter();
            IRow head = sheet.GetRow(sheet.FirstRowNum);
            if (head == null) return table;
            for (int c = 0; c < head.LastCellNum; c++)
            {
                string name = fmt.FormatCellValue(head.GetCell(c));
                table.Columns.Add(name == "" || table.Columns.Contains(name) ? "Column" + (c + 1) : name);
            }
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                DataRow dr = table.NewRow();
                for (int c = 0; c < table.Columns.Count; c++) dr[c] = fmt.FormatCellValue(row.GetCell(c));
                table.Rows.Add(dr);
            }
            return table;
        }

        // Writes the table from (firstRow, firstColumn), counting from 1, under a row of column names
        // when columnHeaders is set; numbers stay numbers.
        public void InsertDataTable(DataTable table, bool columnHeaders, int firstRow, int firstColumn)
        {
            int r = firstRow;
            if (columnHeaders)
            {
                for (int c = 0; c < table.Columns.Count; c++) this[r, firstColumn + c].Value = table.Columns[c].ColumnName;
                r++;
            }
            foreach (DataRow row in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    object v = row[c];
                    if (v is int || v is long || v is decimal || v is double || v is float || v is short) this[r, firstColumn + c].NumberValue = System.Convert.ToDouble(v);
                    else this[r, firstColumn + c].Value = v is System.DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : System.Convert.ToString(v);
                }
                r++;
            }
        }

        // Rows and columns count from 1.
        public CellRange this[int row, int column] => new CellRange(CellUtil.GetCell(CellUtil.GetRow(row - 1, sheet), column - 1));
        public PageSetup PageSetup { get; }
        public CheckBoxCollection CheckBoxes { get; } = new CheckBoxCollection();
    }

    public class PageSetup
    {
        readonly IFooter footer;
        internal PageSetup(IFooter footer) { this.footer = footer; }
        public string LeftFooter { set => footer.Left = value; }
        public string CenterFooter { set => footer.Center = value; }
        public string RightFooter { set => footer.Right = value; }
    }

    public class CellRange
    {
        readonly ICell cell;
        internal CellRange(ICell cell) { this.cell = cell; }
        public string Value { get => cell.ToString(); set => Cleared().SetCellValue(value); }
        public string Text { get => cell.ToString(); set => Cleared().SetCellValue(value); }
        public double NumberValue { set => Cleared().SetCellValue(value); }
        // A new value replaces a formula or an inline string, which NPOI would otherwise keep.
        ICell Cleared() { cell.SetCellType(CellType.Blank); return cell; }

        public string NumberFormat
        {
            set
            {
                var book = cell.Sheet.Workbook;
                var style = book.CreateCellStyle();
                style.CloneStyleFrom(cell.CellStyle);
                style.DataFormat = book.CreateDataFormat().GetFormat(value);
                cell.CellStyle = style;
            }
        }
    }
}

namespace Spire.Xls.Core
{
    public interface ICheckBox
    {
        string Text { get; }
        CheckState CheckState { set; }
    }

    // A form check box: its x:ClientData element in the sheet's VML drawing.
    class CheckBox : ICheckBox
    {
        internal const string X = "urn:schemas-microsoft-com:office:excel";
        readonly XmlElement data;
        internal CheckBox(XmlElement data) { this.data = data; }

        public string Text => data.ParentNode.SelectSingleNode("*[local-name()='textbox']")?.InnerText.Trim();
        public CheckState CheckState
        {
            set
            {
                var old = data["Checked", X];
                if (old != null) data.RemoveChild(old);
                if (value == CheckState.Checked) data.AppendChild(data.OwnerDocument.CreateElement("x", "Checked", X)).InnerText = "1";
            }
        }
    }
}

namespace Spire.Xls.Core.Spreadsheet.Collections
{
    public class CheckBoxCollection : List<ICheckBox> { }
}
