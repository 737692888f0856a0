/*
 * Drives the data-table editor end to end: two Excel workbooks go into a fresh temporary folder, a
 * timer scripts the modal FormDataTable once it shows, and Table4GasEditor.EditValue returns only
 * after the script clicks OK. Script must be started before EditValue, which blocks in the
 * dialog's modal loop while the timer keeps ticking there. Stop then disposes the timer and names
 * any other modal forms that were closed meanwhile.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BitMap.Protocol;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanroNo.Tests
{
    /// <summary>The PropertyGrid's side of an editor call: the object whose row is edited.</summary>
    class GridContext : ITypeDescriptorContext
    {
        /// <summary>
        /// Only Instance carries data; OnComponentChanging returns true so a change goes ahead.
        /// </summary>
        public GridContext(object instance) { Instance = instance; }
        public IContainer Container { get { return null; } }
        public object Instance { get; private set; }
        public PropertyDescriptor PropertyDescriptor { get { return null; } }
        public bool OnComponentChanging() { return true; }
        public void OnComponentChanged() { }
        public object GetService(Type serviceType) { return null; }
    }

    /// <summary>
    /// Runs a script on a modal form once it shows, and closes any other window that opens
    /// meanwhile (a message box), keeping its text for the test to check.
    /// </summary>
    static class Dialogs
    {
        static Timer watchdog;
        static string closed;

        public static void Script<TForm>(Action<TForm> script) where TForm : Form
        {
            closed = "";
            bool done = false;
            watchdog = new Timer { Interval = 100 };
            watchdog.Tick += (s, e) =>
            {
                // ToList takes a snapshot because Close changes Application.OpenForms; other modal
                // forms are closed on every tick, even after the script has run.
                foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !(f is TForm)).ToList())
                {
                    closed += other.GetType().Name + ";";
                    other.Close();
                }
                TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault();
                if (done || form == null || !form.Visible)
                    return;
                done = true;
                // BeginInvoke runs the script after this tick returns; if a click in it opens
                // another modal form, the script waits there while later ticks close that form.
                form.BeginInvoke((Action)(() => script(form)));
            };
            watchdog.Start();
        }

        /// <summary>
        /// Names come joined with ';', one per closed form, so an empty result means nothing was
        /// closed.
        /// </summary>
        public static string Stop()
        {
            watchdog.Dispose();
            return closed;
        }
    }

    public class DataTableDialogTests
    {
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Fills B2:D3 of the renamed first sheet with firstValue + row * 3 + col: with 10 the rows
        /// are 10, 11, 12 and 13, 14, 15.
        /// </summary>
        static string Workbook(string dir, string file, string sheet, int firstValue)
        {
            Excel.Workbook book = new Excel.Application().Workbooks.Add(true);
            Excel.Worksheet first = (Excel.Worksheet)book.Sheets[1];
            first.Name = sheet;
            for (int row = 0; row < 2; row++)
                for (int col = 0; col < 3; col++)
                    ((Excel.Range)first.Cells[row + 2, col + 2]).Value2 = firstValue + row * 3 + col;
            string path = Path.Combine(dir, file);
            book.Close(true, path, null);
            return path;
        }

        [Fact]
        public void EditorImportsFromTheChosenWorkbookExportsAndHandsTheTableBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dialog-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            string firstBook = Workbook(dir, "first.xlsx", "Old", 100);
            string secondBook = Workbook(dir, "second.xlsx", "Lookup", 10);

            Table4Gas gas = new Table4Gas { TableName = "Lookup", BeginCell = "Lookup" };
            gas.TableColumn = "3";
            gas.TableRow = "2";
            // These start at values the assertions reject, so the test fails if the script never
            // ran.
            string chosenSheet = null;
            bool lockedAfter = true;
            Dialogs.Script<FormDataTable>(form =>
            {
                ExcelTable table = Field<ExcelTable>(form, "table");
                table.FileName = firstBook;
                table.FileName = secondBook;
                chosenSheet = table.SheetName;
                lockedAfter = TypeDescriptor.GetProperties(table)["SheetName"].IsReadOnly;
                // Column b, row 2 is B2, where Workbook put each block.
                table.BeginColumn = 'b';
                table.BeginRow = 2;
                Field<Button>(form, "buttonImport").PerformClick();
                // The indexer takes column then row, so 77 replaces 15, the second row's last
                // cell.
                Field<DataGridView>(form, "dataGridView1")[2, 1].Value = "77";
                Field<Button>(form, "buttonExport").PerformClick();
                Field<Button>(form, "buttonOK").PerformClick();
            });

            object result = new Table4GasEditor().EditValue(new GridContext(gas), null, gas.Table);

            Assert.Equal("", Dialogs.Stop());
            Assert.Equal("Lookup", chosenSheet);
            Assert.False(lockedAfter);
            Assert.Equal(new[] { 10, 11, 12, 13, 14, 77 }, result);
            // The export is read from dir, the current directory; the second row's first and last
            // values, 13 and 77, are expected in A2 and C2.
            Excel.Workbook exported = new Excel.Application().Workbooks._Open(Path.Combine(dir, "Book1.xlsx"));
            Excel.Worksheet data = (Excel.Worksheet)exported.Sheets[1];
            Assert.Equal("Data", data.Name);
            Assert.Equal(13.0, ((Excel.Range)data.Cells[2, 1]).Value2);
            Assert.Equal(77.0, ((Excel.Range)data.Cells[2, 3]).Value2);
        }
    }
}
