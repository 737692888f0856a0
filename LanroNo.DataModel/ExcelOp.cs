/*
 * Moves tabular data between a DataSet and an .xlsx file through the Open XML SDK. Serialize finds
 * each table's sheet by the table name and writes a header row only when it creates that sheet. It
 * places new rows after the highest row index already in the sheet, and ChannelStatus filters the
 * columns. DeSerialize takes each sheet's first row with cells as the column names, places cells
 * by their references and stores every later row as strings. Each method raises its finished event
 * after the document has been disposed.
 */
namespace LanroNo.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// Writes a DataSet to an .xlsx workbook, one worksheet per table with a header row of column
    /// names, and reads such a workbook back with every cell as its text.
    /// </summary>
    public class ExcelOp
    {
        /// <summary>
        /// Both events take no arguments and fire only when the method gets past its using block;
        /// an exception thrown inside skips them.
        /// </summary>
        public event SerializeFinishedEventHandler SerializeFinishedEvent;

        public event DeSerializeFinishedEventHandler DeSerializeFinishedEvent;

        /// <summary>
        /// A column named here with false is left out of the workbook; every other column is
        /// written. Unset writes them all.
        /// </summary>
        public Dictionary<string, bool> ChannelStatus { get; set; }

        private static string LocalPath(string file)
        {
            // Lets Windows-style paths such as "logs\run.xlsx" work where the separator is '/'; on
            // Windows the path comes back unchanged.
            return file.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// With append the rows go under those already in the table's sheet, and a missing file or
        /// sheet is made; without it the workbook is written anew.
        /// </summary>
        public void Serialize(string file, DataSet dataset, bool append)
        {
            string path = LocalPath(file);
            // GetFullPath comes first because a bare name such as "run.xlsx" would give an empty
            // directory name, and CreateDirectory rejects that; with it, the current directory is
            // used.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // Appending to a file that does not exist yet falls through to Create, so the first
            // append makes the workbook.
            bool existing = append && File.Exists(path);
            using (SpreadsheetDocument doc = existing ? SpreadsheetDocument.Open(path, true)
                : SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart book = existing ? doc.WorkbookPart : doc.AddWorkbookPart();
                if (!existing)
                    book.Workbook = new Workbook(new Sheets());
                Sheets sheets = book.Workbook.Sheets;
                foreach (DataTable table in dataset.Tables)
                {
                    DataColumn[] columns = table.Columns.Cast<DataColumn>()
                        .Where(c => ChannelStatus == null || !ChannelStatus.ContainsKey(c.ColumnName) || ChannelStatus[c.ColumnName]).ToArray();
                    // An existing sheet keeps its old header row, so appended rows must have the
                    // same filtered columns in the same order.
                    Sheet sheet = sheets.Elements<Sheet>().FirstOrDefault(s => s.Name == table.TableName);
                    SheetData data;
                    if (sheet == null)
                    {
                        WorksheetPart part = book.AddNewPart<WorksheetPart>();
                        data = new SheetData();
                        part.Worksheet = new Worksheet(data);
                        // The new id is one above the largest id present: ids 1 and 3 give 4, and
                        // an empty workbook gives 1.
                        uint id = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).DefaultIfEmpty(0u).Max() + 1;
                        sheets.Append(new Sheet { Name = table.TableName, SheetId = id, Id = book.GetIdOfPart(part) });
                        data.Append(NewRow(1, columns.Select(c => (object)c.ColumnName)));
                    }
                    else
                    {
                        data = ((WorksheetPart)book.GetPartById(sheet.Id)).Worksheet.GetFirstChild<SheetData>();
                    }
                    // A new sheet holds only its header at row 1, so data starts at row 2;
                    // appending to a sheet whose last row is 40 starts at 41.
                    uint next = data.Elements<Row>().Select(r => r.RowIndex.Value).DefaultIfEmpty(0u).Max() + 1;
                    foreach (DataRow row in table.Rows)
                        data.Append(NewRow(next++, columns.Select(c => row[c])));
                }
            }
            if (SerializeFinishedEvent != null)
                SerializeFinishedEvent();
        }

        private static Row NewRow(uint index, IEnumerable<object> values)
        {
            Row row = new Row { RowIndex = index };
            int column = 0;
            foreach (object value in values)
            {
                // The reference is built before null values are skipped, so a null in the second
                // column leaves B empty and the third value still lands in C.
                string reference = ColumnName(++column) + index;
                if (value == null || value is DBNull)
                    continue;
                if (value is string)
                    row.Append(new Cell { CellReference = reference, DataType = CellValues.InlineString, InlineString = new InlineString(new Text((string)value)) });
                else
                    row.Append(new Cell { CellReference = reference, CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture)) });
            }
            return row;
        }

        /// <summary>1 gives "A", 27 gives "AA".</summary>
        private static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        /// <summary>0-based column of a reference such as "C7"; -1 when there is none.</summary>
        private static int ColumnIndex(string reference)
        {
            int column = 0;
            foreach (char c in (reference ?? "").TakeWhile(char.IsLetter))
                column = column * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            return column - 1;
        }

        /// <summary>
        /// One table per worksheet, named after it, with the columns of its first row; every cell
        /// comes back as its text and an empty cell as DBNull.
        /// </summary>
        public DataSet DeSerialize(string file)
        {
            DataSet dataset = new DataSet();
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(LocalPath(file), false))
            {
                WorkbookPart book = doc.WorkbookPart;
                // A workbook without a shared string part gets null here; Text looks at the table
                // only for cells typed SharedString.
                SharedStringTable strings = book.SharedStringTablePart == null ? null : book.SharedStringTablePart.SharedStringTable;
                foreach (Sheet sheet in book.Workbook.Sheets.Elements<Sheet>())
                {
                    DataTable table = dataset.Tables.Add(sheet.Name);
                    foreach (Row row in ((WorksheetPart)book.GetPartById(sheet.Id)).Worksheet.Descendants<Row>())
                    {
                        Dictionary<int, string> cells = new Dictionary<int, string>();
                        int column = -1;
                        foreach (Cell cell in row.Elements<Cell>())
                        {
                            int at = ColumnIndex(cell.CellReference);
                            // A cell without a reference takes the column after the previous cell,
                            // so the first such cell in a row takes column 0.
                            column = at < 0 ? column + 1 : at;
                            // If two cells resolve to the same column, the later one wins.
                            cells[column] = Text(cell, strings);
                        }
                        // The first row that has cells becomes the header. A row with no cells
                        // adds no columns, so the row after it is tried next.
                        if (table.Columns.Count == 0)
                        {
                            for (int i = 0; i <= cells.Keys.DefaultIfEmpty(-1).Max(); i++)
                                table.Columns.Add(cells.ContainsKey(i) ? cells[i] : "Column" + (i + 1), typeof(string));
                            continue;
                        }
                        DataRow dataRow = table.NewRow();
                        // Cells to the right of the header's last column are dropped, and null
                        // texts leave the field as DBNull.
                        foreach (KeyValuePair<int, string> cell in cells.Where(c => c.Key < table.Columns.Count && c.Value != null))
                            dataRow[cell.Key] = cell.Value;
                        table.Rows.Add(dataRow);
                    }
                }
            }
            if (DeSerializeFinishedEvent != null)
                DeSerializeFinishedEvent();
            return dataset;
        }

        private static string Text(Cell cell, SharedStringTable strings)
        {
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InlineString.InnerText;
            if (cell.CellValue == null)
                return null;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                return strings.ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
            return cell.CellValue.Text;
        }
    }
}
