/*
 * Shows a Table4Gas's flat iTableData array as an editable grid of wRow by wColumn text cells. It
 * can fill that grid from an Excel sheet described by an ExcelTable, which the user edits in the
 * property grid, and export the grid to a new workbook. Assigning Data4PID copies the table name
 * and begin cell into the ExcelTable and fills the grid. Reading Data4PID writes the grid back
 * into the array first. A sentinel (Int32.MaxValue when signed, the UInt32.MaxValue bit pattern
 * when unsigned) stands for an empty cell in both directions.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace BitMap.Protocol
{
    public class FormDataTable : Form
    {
        /// <summary>
        /// Supplies SheetName, BeginRow, BeginColumn2 and GetCellValue to the import and is
        /// released in FormClosed.
        /// </summary>
        private ExcelTable table = new ExcelTable();    //Excel表格

        private Table4Gas table4Gas;            //Gas表格信息
        /// <summary>
        /// Set only when the write-back throws; FormClosing reads it to keep the form open.
        /// </summary>
        private bool haveException = false;     //是否导入数据有错误

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Button buttonImport;
        private Button buttonOK;
        private DataGridView dataGridView1;
        private Button buttonExport;
        private PropertyGrid propertyGrid1;

        public FormDataTable()
        {
            InitializeComponent();
            dataGridView1.ColumnHeadersVisible = false;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.AllowUserToOrderColumns = false;
            dataGridView1.AllowUserToResizeRows = false;
            // With no user-added rows and no new-row placeholder, Rows.Count stays equal to wRow,
            // which GetData4Gas and the import both check before touching cells.
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.MultiSelect = false;
            propertyGrid1.SelectedObject = table;
        }

        public Table4Gas Data4PID
        {
            // Writes pending grid edits into table4Gas before returning it, so every read reflects
            // the grid; the same object is returned even if that write-back skipped or failed.
            get
            {
                GetData4Gas();
                return table4Gas;
            }
            set
            {
                table4Gas = value;
                // IsReadOnly is read only here, so it must be set before Data4PID is assigned for
                // the lock to apply.
                dataGridView1.ReadOnly = IsReadOnly;
                buttonImport.Enabled = !IsReadOnly;
                propertyGrid1.Enabled = !IsReadOnly;
                table.TableName = table4Gas.TableName;
                table.BeginCell = table4Gas.BeginCell;
                ShowData4Gas();
            }
        }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// 显示列表信息
        /// </summary>
        private void ShowData4Gas()
        {
            dataGridView1.Columns.Clear();
            dataGridView1.Rows.Clear();
            for (ushort i = 1; i <= table4Gas.wColumn; i++)
            {
                dataGridView1.Columns.Add("Col" + i.ToString(), "Data" + i.ToString());
                dataGridView1.Columns[i - 1].SortMode = DataGridViewColumnSortMode.NotSortable;
                dataGridView1.Columns[i - 1].ValueType = typeof(string);
                dataGridView1.Columns[i - 1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dataGridView1.Columns[i - 1].Width = 80;
            }
            dataGridView1.Rows.Add(table4Gas.wRow);
            for (int j = 0; j < table4Gas.wRow; j++)
            {
                for (int n = 0; n < table4Gas.wColumn; n++)
                {
                    // Row-major index: with wColumn 4, row 2 and column 1 give k = 1 + 2*4 = 9.
                    int k = n + j * table4Gas.wColumn;
                    int data = table4Gas.iTableData[k];
                    if (!table4Gas.IsSigned)
                    {
                        // Reinterprets the same 32 bits, so -1 becomes 4294967295, which equals
                        // UInt32.MaxValue and is shown as an empty cell.
                        uint unsignedData = BitConverter.ToUInt32(BitConverter.GetBytes(data), 0);//转成unsigned
                        dataGridView1[n, j].Value = unsignedData == UInt32.MaxValue ? null : unsignedData.ToString();
                    }
                    else
                    {
                        dataGridView1[n, j].Value = data == Int32.MaxValue ? null : data.ToString();
                    }
                }
            }
            dataGridView1.AutoResizeColumns();
        }

        /// <summary>
        /// 获取表格信息
        /// </summary>
        private void GetData4Gas()
        {
            haveException = false;
            // A grid whose shape differs from the table, or a missing table, leaves iTableData
            // untouched.
            if (table4Gas == null || dataGridView1.Columns.Count != table4Gas.wColumn || dataGridView1.Rows.Count != table4Gas.wRow)
            {
                return;
            }
            try
            {
                for (int j = 0; j < table4Gas.wRow; j++)
                {
                    for (int n = 0; n < table4Gas.wColumn; n++)
                    {
                        int k = n + j * table4Gas.wColumn;
                        if (table4Gas.IsSigned)
                        {
                            int value;
                            // TryParse fails on null, so empty cells fall through to the sentinel
                            // branch.
                            if (Int32.TryParse((string)dataGridView1[n, j].Value, out value))
                            {
                                table4Gas.iTableData[k] = value;
                            }
                            else if (dataGridView1[n, j].Value == null || ((string)dataGridView1[n, j].Value).Trim() == "")
                            {
                                table4Gas.iTableData[k] = Int32.MaxValue;
                            }
                            else
                            {
                                // Unparsable text is selected so the user can find it and is
                                // stored as the empty sentinel; this does not set haveException,
                                // so it does not block closing.
                                dataGridView1[n, j].Selected = true;
                                table4Gas.iTableData[k] = Int32.MaxValue;
                            }
                        }
                        else
                        {
                            uint value;
                            if (UInt32.TryParse((string)dataGridView1[n, j].Value, out value))
                            {
                                // Stores the uint's bit pattern, so 3000000000 is kept as
                                // -1294967296 and ShowData4Gas turns it back.
                                table4Gas.iTableData[k] = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
                            }
                            else if (dataGridView1[n, j].Value == null || ((string)dataGridView1[n, j].Value).Trim() == "")
                            {
                                // The empty sentinel is the bit pattern of UInt32.MaxValue (-1 as
                                // int), so a typed 4294967295 reads back as an empty cell.
                                table4Gas.iTableData[k] = BitConverter.ToInt32(BitConverter.GetBytes(UInt32.MaxValue), 0);
                            }
                            else
                            {
                                dataGridView1[n, j].Selected = true;
                                table4Gas.iTableData[k] = BitConverter.ToInt32(BitConverter.GetBytes(UInt32.MaxValue), 0);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, exception.Source);
                // Lets FormClosing cancel the close after the message is shown.
                haveException = true;
            }
        }

        private void dataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling DataError replaces the grid's own default error dialog with this message.
            MessageBox.Show(e.Exception.Message);
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            Microsoft.Office.Interop.Excel.Application excel = null;
            Microsoft.Office.Interop.Excel.Workbook book = null;
            Microsoft.Office.Interop.Excel.Worksheet sheet = null;

            try
            {
                excel = new Microsoft.Office.Interop.Excel.Application();
                excel.Visible = false;
                book = excel.Workbooks.Add(true);
                sheet = (Microsoft.Office.Interop.Excel.Worksheet)book.Sheets[1];
                sheet.Name = "Data";
                // Excel cells are 1-based, so grid cell [column j, row n] goes to sheet row n+1,
                // column j+1.
                for (int j = 0; j < dataGridView1.Columns.Count; j++)
                {
                    for (int n = 0; n < dataGridView1.Rows.Count; n++)
                    {
                        ((Microsoft.Office.Interop.Excel.Range)sheet.Cells[n + 1, j + 1]).Value2 = dataGridView1[j, n].Value;
                    }
                }
                // The filled workbook is shown for the user to keep; Excel stays open after the
                // references below are released.
                excel.Visible = true;
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
            finally
            {
                // Runs on success and failure alike; only the COM references are released, and no
                // Quit is called on the application.
                if (sheet != null && System.Runtime.InteropServices.Marshal.IsComObject(sheet))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                }
                if (book != null && System.Runtime.InteropServices.Marshal.IsComObject(book))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(book);
                }
                if (excel != null && System.Runtime.InteropServices.Marshal.IsComObject(excel))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                }
            }
        }

        /// <summary>
        /// Excel导入
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            int columns = 0;
            int rows = 0;
            // Without a table both counts stay 0, so only a grid with no rows and no columns
            // passes the check below, and its loops do nothing.
            if (table4Gas != null)
            {
                columns = table4Gas.wColumn;
                rows = table4Gas.wRow;
            }
            // Returns silently while no sheet name is set or the grid shape differs from the
            // table.
            if (table.SheetName == null || dataGridView1.Columns.Count != columns || dataGridView1.Rows.Count != rows)
            {
                return;
            }
            try
            {
                for (int j = 0; j < columns; j++)
                {
                    for (int n = 0; n < rows; n++)
                    {
                        // Offsets from the ExcelTable's start cell: with BeginRow 5 and
                        // BeginColumn2 3, grid cell [column 2, row 1] reads GetCellValue(6, 5).
                        object obj = table.GetCellValue((int)table.BeginRow + n, (int)table.BeginColumn2 + j);
                        if (obj != null)
                        {
                            // Stored as text because GetData4Gas casts every cell value to string.
                            dataGridView1[j, n].Value = obj.ToString();
                        }
                        else
                        {
                            dataGridView1[j, n].Value = null;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        private void FormDataTable_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (table != null)
            {
                // Frees whatever Excel objects the ExcelTable opened during import.
                table.ReleaseExcel();
            }
        }

        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // NeedRefresh is raised on the ExcelTable side; it is cleared after each change so the
            // next edit decides afresh whether the grid must redraw.
            if (table.NeedRefresh)
            {
                propertyGrid1.Refresh();
            }
            table.NeedRefresh = false;
        }

        //相关设置
        private void FormDataTable_Load(object sender, EventArgs e)
        {
            CommonSetting.SetColumnWidth(propertyGrid1, 160);
        }

        //关闭检查
        private void FormDataTable_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close whose reason is None, such as the one ended by the OK button's DialogResult,
            // first writes the grid back and stays open if that write-back threw.
            if (e.CloseReason == CloseReason.None)
            {
                GetData4Gas();
                if (haveException)
                {
                    e.Cancel = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Three layout rows: the data grid takes the remaining height, the property grid gets a
        /// fixed 120 pixels and the buttons a fixed 32 pixels.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.dataGridView1 = new DataGridView();
            this.propertyGrid1 = new PropertyGrid();
            this.buttonExport = new Button();
            this.buttonImport = new Button();
            this.buttonOK = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33F));
            this.tableLayoutPanel1.Controls.Add(this.dataGridView1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.propertyGrid1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.buttonExport, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonImport, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonOK, 2, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(3, 4, 3, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 120F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tableLayoutPanel1.Size = new Size(780, 558);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel1.SetColumnSpan(this.dataGridView1, 3);
            this.dataGridView1.Dock = DockStyle.Fill;
            this.dataGridView1.Location = new Point(3, 4);
            this.dataGridView1.Margin = new Padding(3, 4, 3, 4);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new Size(774, 398);
            this.dataGridView1.TabIndex = 3;
            this.dataGridView1.DataError += new DataGridViewDataErrorEventHandler(this.dataGridView1_DataError);
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.CategoryForeColor = SystemColors.ActiveCaption;
            this.tableLayoutPanel1.SetColumnSpan(this.propertyGrid1, 3);
            this.propertyGrid1.Dock = DockStyle.Fill;
            this.propertyGrid1.HelpVisible = false;
            this.propertyGrid1.LineColor = SystemColors.ControlDark;
            this.propertyGrid1.Location = new Point(3, 410);
            this.propertyGrid1.Margin = new Padding(3, 4, 3, 4);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.PropertySort = PropertySort.Categorized;
            this.propertyGrid1.Size = new Size(774, 112);
            this.propertyGrid1.TabIndex = 5;
            this.propertyGrid1.ToolbarVisible = false;
            this.propertyGrid1.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            this.buttonExport.Location = new Point(85, 530);
            this.buttonExport.Margin = new Padding(3, 4, 3, 4);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new Size(87, 36);
            this.buttonExport.TabIndex = 4;
            this.buttonExport.Text = "Export";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new EventHandler(this.buttonExport_Click);
            // 
            // buttonImport
            // 
            this.buttonImport.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            this.buttonImport.Location = new Point(346, 530);
            this.buttonImport.Margin = new Padding(3, 4, 3, 4);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new Size(87, 36);
            this.buttonImport.TabIndex = 1;
            this.buttonImport.Text = "Import";
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new EventHandler(this.buttonImport_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(607, 530);
            this.buttonOK.Margin = new Padding(3, 4, 3, 4);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(87, 24);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // FormDataTable
            // 
            this.AutoScaleDimensions = new SizeF(7F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(780, 558);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDataTable";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Data Table";
            this.FormClosing += new FormClosingEventHandler(this.FormDataTable_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.FormDataTable_FormClosed);
            this.Load += new EventHandler(this.FormDataTable_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
