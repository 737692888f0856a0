// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program reached through COM, which
// cannot run here. This holds only the members that BitMap.Protocol calls, and reads and writes
// real .xlsx files through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        private readonly Workbooks workbooks = new Workbooks();

        private bool visible;

        /// <summary>
        /// No window can be shown here, so making the application visible writes each workbook that
        /// was never saved to the working directory under its name (Book1.xlsx for the first one
        /// added), as the user would save what is shown.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (value)
                    foreach (Workbook book in workbooks.Open.Where(b => b.Path == null))
                        book.SaveAs(Path.Combine(Directory.GetCurrentDirectory(), book.Name + ".xlsx"));
            }
        }

        public Workbooks Workbooks { get { return workbooks; } }

        /// <summary>Closes every workbook without saving it: nothing here can ask the user.</summary>
        public void Quit()
        {
            workbooks.Open.Clear();
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Open = new List<Workbook>();
        private int added;

        /// <summary>
        /// Only Filename is used; every other argument is ignored, unlike Excel, which honours
        /// ReadOnly, Password and the rest. The file is read into memory and closed again, so it is
        /// not kept locked while the workbook is open.
        /// </summary>
        public Workbook _Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null)
        {
            Workbook book = new Workbook(this, Path.GetFileNameWithoutExtension(Filename));
            book.Path = Filename;
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(Filename, false))
            {
                WorkbookPart wbPart = doc.WorkbookPart;
                SharedStringTablePart sst = wbPart.SharedStringTablePart;
                foreach (X.Sheet s in wbPart.Workbook.Sheets.Elements<X.Sheet>())
                {
                    Worksheet sheet = book.Sheets.Add(s.Name);
                    WorksheetPart part = (WorksheetPart)wbPart.GetPartById(s.Id);
                    foreach (X.Cell c in part.Worksheet.Descendants<X.Cell>())
                        sheet.Values[CellIndex(c.CellReference)] = CellValue(c, sst);
                }
            }
            Open.Add(book);
            return book;
        }

        /// <summary>
        /// Template is ignored, and the new workbook always has one sheet named Sheet1; Excel
        /// applies the template and uses its own setting for how many sheets to add.
        /// </summary>
        public Workbook Add(object Template)
        {
            Workbook book = new Workbook(this, "Book" + (++added));
            book.Sheets.Add("Sheet1");
            Open.Add(book);
            return book;
        }

        private static object CellValue(X.Cell c, SharedStringTablePart sst)
        {
            if (c.DataType != null && c.DataType.Value == X.CellValues.InlineString)
                return c.InlineString.InnerText;
            if (c.CellValue == null)
                return null;
            string text = c.CellValue.Text;
            if (c.DataType == null || c.DataType.Value == X.CellValues.Number)
                return double.Parse(text, CultureInfo.InvariantCulture);
            if (c.DataType.Value == X.CellValues.SharedString)
                return sst.SharedStringTable.ElementAt(int.Parse(text)).InnerText;
            if (c.DataType.Value == X.CellValues.Boolean)
                return text == "1";
            return text;
        }

        /// <summary>"B3" gives row 3, column 2.</summary>
        internal static Tuple<int, int> CellIndex(string reference)
        {
            int col = 0, i = 0;
            for (; i < reference.Length && char.IsLetter(reference[i]); i++)
                col = col * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
            return Tuple.Create(int.Parse(reference.Substring(i)), col);
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;

        internal Workbook(Workbooks owner, string name)
        {
            this.owner = owner;
            Name = name;
            Sheets = new Sheets();
        }

        internal string Name;
        internal string Path;

        public Sheets Sheets { get; private set; }

        /// <summary>
        /// Only a SaveChanges of true saves. Any other value, including one left out, closes
        /// without saving, whereas Excel asks the user when SaveChanges is left out.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (SaveChanges is bool && (bool)SaveChanges)
                SaveAs(Filename as string ?? Path);
            owner.Open.Remove(this);
        }

        internal void SaveAs(string file)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wbPart = doc.AddWorkbookPart();
                wbPart.Workbook = new X.Workbook(new X.Sheets());
                uint id = 1;
                foreach (Worksheet sheet in Sheets.List)
                {
                    WorksheetPart part = wbPart.AddNewPart<WorksheetPart>();
                    X.SheetData data = new X.SheetData();
                    foreach (var row in sheet.Values.Where(v => v.Value != null).GroupBy(v => v.Key.Item1).OrderBy(g => g.Key))
                    {
                        X.Row xRow = new X.Row { RowIndex = (uint)row.Key };
                        foreach (var cell in row.OrderBy(v => v.Key.Item2))
                            xRow.Append(NewCell(Range.Reference(cell.Key.Item1, cell.Key.Item2), cell.Value));
                        data.Append(xRow);
                    }
                    part.Worksheet = new X.Worksheet(data);
                    wbPart.Workbook.Sheets.Append(new X.Sheet { Name = sheet.Name, SheetId = id++, Id = wbPart.GetIdOfPart(part) });
                }
                wbPart.Workbook.Save();
            }
            Path = file;
        }

        private static X.Cell NewCell(string reference, object value)
        {
            X.Cell cell = new X.Cell { CellReference = reference };
            // Values of other types, such as short, byte or bool, are written as text and come
            // back from _Open as strings; Excel keeps them as numbers and booleans.
            if (value is double || value is int || value is uint || value is long || value is float || value is decimal)
            {
                cell.CellValue = new X.CellValue(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                cell.DataType = X.CellValues.InlineString;
                cell.InlineString = new X.InlineString(new X.Text(Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            return cell;
        }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> List = new List<Worksheet>();

        public int Count { get { return List.Count; } }

        /// <summary>1-based, as in Excel.</summary>
        public object this[object index] { get { return List[Convert.ToInt32(index) - 1]; } }

        internal Worksheet Add(string name)
        {
            Worksheet sheet = new Worksheet { Name = name };
            List.Add(sheet);
            return sheet;
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        public string Name { get; set; }

        public Range Cells { get { return new Range(this, 0, 0); } }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, col;

        internal Range(Worksheet sheet, int row, int col)
        {
            this.sheet = sheet;
            this.row = row;
            this.col = col;
        }

        public object this[object row, object col]
        {
            get { return new Range(sheet, Convert.ToInt32(row), Convert.ToInt32(col)); }
        }

        /// <summary>
        /// Numbers read back as double and text as string; as in Excel, text that reads as a number
        /// is stored as one.
        /// </summary>
        public object Value2
        {
            get
            {
                object value;
                sheet.Values.TryGetValue(Tuple.Create(row, col), out value);
                return value;
            }
            set
            {
                double number;
                if (value is string && double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    value = number;
                sheet.Values[Tuple.Create(row, col)] = value;
            }
        }

        internal static string Reference(int row, int col)
        {
            string letters = "";
            for (; col > 0; col = (col - 1) / 26)
                letters = (char)('A' + (col - 1) % 26) + letters;
            return letters + row;
        }
    }
}
