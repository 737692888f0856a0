/*
 * Lets a property grid choose, for a named table, an Excel workbook, one of its worksheets and a
 * starting cell, and read that cell's value. The file and sheet names are stored in the
 * executable's appSettings under keys built from the table name. Setting TableName reads them back
 * and passes them through the FileName and SheetName setters. FileName opens the workbook in the
 * Excel application held in ConstSetting.xApp, refills sheetList and unlocks the sheet and cell
 * properties. SheetName resolves the worksheet that GetCellValue reads. ReleaseExcel closes
 * everything and clears all three references.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Design;
using System.Configuration;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Data.OleDb;

namespace BitMap.Protocol {
    public class ExcelTable : MyCustomTypeDescriptor {
        private string strFileName;
        private string strSheetName;
        private string strTableName;
        private string strBeginCell;
        private bool bNeedRefresh;
        /// <summary>
        /// Column and row are 1-based, the numbering Excel's Cells indexer uses.
        /// </summary>
        private uint intBeginColumn = 1;
        private uint intBeginRow = 1;
        /// <summary>
        /// COM objects owned by this instance; xSheet stays null until a SheetName matches a
        /// worksheet in xBook.
        /// </summary>
        private Excel.Workbook xBook;
        private Excel.Worksheet xSheet;

        /// <summary>
        /// Sheet names in workbook order; the SheetName dropdown offers these, and an empty list
        /// keeps SheetName, BeginColumn and BeginRow read-only.
        /// </summary>
        private System.Collections.ArrayList sheetList = new System.Collections.ArrayList();

        #region 

        [Category("Import from Excel"), Browsable(false), ReadOnly(false)]
        public bool NeedRefresh
        {
            get { return bNeedRefresh;}
            set { bNeedRefresh = value; }
        }

        [Description("Table Name"), DisplayName("Table Name"), Browsable(false), ReadOnly(true)]
        public string TableName
        {
            get { return strTableName;}
            set
            {
                strTableName = value;
                // For table "T1" the keys are "T1_ExcelFile" and "T1_SheetName"; a missing key
                // yields null.
                strFileName = ConfigurationManager.AppSettings[strTableName + "_ExcelFile"];
                string storedSheet = ConfigurationManager.AppSettings[strTableName + "_SheetName"];
                // Goes through the setters so the sheet list is rebuilt and the values are written
                // back to config. GetSheetList picks the first sheet, so the stored sheet is set
                // after it.
                this.FileName = strFileName;
                this.SheetName = storedSheet;
            }
        }

        [Description("Begin Cell"), DisplayName("Begin Cell"), Browsable(false), ReadOnly(true)]
        public string BeginCell
        {
            get { return strBeginCell;}
            set
            {
                // Column and row come from keys built on this value, e.g. "X_BeginColumn" and
                // "X_BeginRow" for "X"; an empty column falls back to "A" and an unparsable row to
                // 1.
                strBeginCell = value;
                string ch = ConfigurationManager.AppSettings[strBeginCell + "_BeginColumn"];
                if (ch == null || ch.Length == 0)
                    ch = "A";
                if(!uint.TryParse(ConfigurationManager.AppSettings[strBeginCell 
                    + "_BeginRow"],out intBeginRow))
                    intBeginRow = 1;
                // Only the first character is used, so a stored "AB" gives column A.
                BeginColumn = ch[0];
                BeginRow = intBeginRow;
            }
        }

        [Category("Import from Excel"),
        Editor(typeof(ExcelEditor), typeof(UITypeEditor)),
        ReadOnly(false)]
        public string FileName
        {
            get { return strFileName; }
            set {
                strFileName = value;
                // The sheet list must be rebuilt before the read-only flags, which depend on its
                // count.
                GetSheetList();
                CommonSetting.SetPropertyReadOnly(this, "SheetName", sheetList.Count <= 0);
                CommonSetting.SetPropertyReadOnly(this, "BeginColumn", sheetList.Count <= 0);
                CommonSetting.SetPropertyReadOnly(this, "BeginRow", sheetList.Count <= 0);
                bNeedRefresh = true;
                // Removing first makes the key hold only the new value. RefreshSection makes later
                // ConfigurationManager.AppSettings reads, such as those in TableName, see what was
                // just saved.
                config.AppSettings.Settings.Remove(strTableName + "_ExcelFile");
                config.AppSettings.Settings.Add(strTableName + "_ExcelFile", strFileName);
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        [Category("Import from Excel"),
        TypeConverter(typeof(SheetNameConverter)),
        ReadOnly(true)]
        public string SheetName
        {
            get { return strSheetName; }
            set { 
                strSheetName = value;
                config.AppSettings.Settings.Remove(strTableName + "_SheetName");
                config.AppSettings.Settings.Add(strTableName + "_SheetName", strSheetName);
                config.Save(System.Configuration.ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
                try
                {
                    // Cleared first so a name with no match does not leave the previous sheet
                    // selected; if no workbook is open the loop throws, the exception is swallowed
                    // and xSheet stays null.
                    xSheet = null;
                    for (int i = 0; i < xBook.Sheets.Count; i++)
                    {
                        // Sheets is 1-based, hence i + 1.
                        Excel.Worksheet xSheetCheck = (Excel.Worksheet)xBook.Sheets[i + 1];
                        if (xSheetCheck.Name == SheetName)
                        {
                            xSheet = xSheetCheck;
                            break;
                        }
                    }
                }
                catch { }
            }
        }

        [Category("Import from Excel"), Browsable(false)]
        public uint BeginColumn2 { get { return intBeginColumn; } }

        [Category("Import from Excel"), ReadOnly(true)]
        public char BeginColumn
        {
            // For example, intBeginColumn 3 gives 'A' + 2 = 'C'.
            get { return (char)('A' + intBeginColumn - 1); }
            set { 
                // Lower case is folded, so 'c' gives 67 - 65 + 1 = 3; anything outside A–Z resets
                // to column 1, which limits the range to columns 1–26.
                if(Char.IsLower(value))
                    value = Char.ToUpper(value);
                if(value >= 'A' && value <= 'Z')
                    intBeginColumn = (uint)value - (uint)'A' + 1;
                else
                    intBeginColumn = 1;
            }
        }

        [Category("Import from Excel"), ReadOnly(true)]
        public uint BeginRow {
            get { return intBeginRow; }
            set {
                // Zero is ignored and the previous row is kept.
                if (value >= 1)
                    intBeginRow = value;
            }
        }

        #endregion

        /// <summary>
        /// Feeds the SheetName dropdown from the edited instance's sheetList; being exclusive, the
        /// grid accepts only names in that list.
        /// </summary>
        class SheetNameConverter : StringConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                ExcelTable obj = (ExcelTable)context.Instance;
                return new StandardValuesCollection(obj.sheetList);
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }
        }

        /// <summary>
        /// Opened when the instance is created, before the constructor body runs; the FileName and
        /// SheetName setters write through it.
        /// </summary>
        private Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

        public ExcelTable()
        {
            // sheetList is still empty here, so all three properties start read-only.
            CommonSetting.SetPropertyReadOnly(this, "SheetName", sheetList.Count <= 0);
            CommonSetting.SetPropertyReadOnly(this, "BeginColumn", sheetList.Count <= 0);
            CommonSetting.SetPropertyReadOnly(this, "BeginRow", sheetList.Count <= 0);
        }

        /// <summary>
        /// With no file name or a missing file, the list simply stays empty. Otherwise the workbook
        /// already open is closed without saving, and the new one is opened in the hidden shared
        /// application. Any failure releases all of Excel, including the shared application, and
        /// shows the message.
        /// </summary>
        private void GetSheetList()
        {
            sheetList.Clear();
            if (FileName != null && File.Exists(FileName))
            {
                try
                {
                    if (ConstSetting.xApp == null)
                        ConstSetting.xApp = new Excel.Application();
                    ConstSetting.xApp.Visible = false;
                    if (xBook != null)
                    {
                        xBook.Close(false, FileName, Missing.Value);
                        if (Marshal.IsComObject(xBook)) Marshal.ReleaseComObject(xBook);
                        xBook = null;
                    }
                    // Every optional argument of _Open is passed as Missing.Value so Excel uses
                    // its defaults.
                    xBook = ConstSetting.xApp.Workbooks._Open(FileName,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value);

                    for (int i = 0; i < xBook.Sheets.Count; i++)
                    {
                        Excel.Worksheet xSheetCheck = (Excel.Worksheet)xBook.Sheets[i + 1];
                        sheetList.Add(xSheetCheck.Name);
                    }

                    // Assigning through the setter saves the first sheet's name to config and
                    // resolves xSheet, replacing any previously stored sheet.
                    if (sheetList.Count > 0)
                        SheetName = (string)sheetList[0];
                }
                catch (Exception ex)
                {
                    ReleaseExcel();
                    MessageBox.Show(ex.Message);
                }
            }
        }

        public object GetCellValue(int row, int col)
        {
            // Needs a resolved xSheet; row and column are 1-based. Value2 returns the raw cell
            // value without Currency or Date conversion.
            Excel.Range xRange = (Excel.Range)xSheet.Cells[row, col];
            return xRange.Value2;
        }

        /// <summary>
        /// Shows the value at the begin cell in a message box. For column C and row 5 it reads
        /// Cells[5, 3] and shows "Column3, Row5 = ...".
        /// </summary>
        public void LetUsTest()
        {
            if (FileName != null && File.Exists(FileName) && SheetName != null)
            {
                try
                {
                    if (ConstSetting.xApp == null)
                        ConstSetting.xApp = new Excel.Application();
                    ConstSetting.xApp.Visible = false;
                    // Opening through GetSheetList also resets SheetName to the first sheet and
                    // saves that name.
                    if (xBook == null)
                        GetSheetList();

                    object columnValue = GetCellValue((int)BeginRow, (int)BeginColumn2);
                    StringBuilder message = new StringBuilder();
                    message.Append("Column" + BeginColumn2.ToString() + ", Row" + BeginRow.ToString() + " = " + columnValue.ToString());
                    MessageBox.Show(message.ToString(),"Value");
                }
                catch (Exception ex)
                {
                    ReleaseExcel();
                    MessageBox.Show(ex.Message);
                }
            }
        }

        #region Excel

        /// <summary>
        /// Errors while closing are swallowed. The finally block still clears all references, so
        /// the next use creates a new Excel application. Because the application is shared, this
        /// also affects any other instance using ConstSetting.xApp.
        /// </summary>
        public void ReleaseExcel()
        {
            try
            {
                if (xSheet != null && Marshal.IsComObject(xSheet))
                    Marshal.ReleaseComObject(xSheet);
                if (xBook != null)
                {
                    xBook.Close(false, FileName, Missing.Value);
                    if (Marshal.IsComObject(xBook)) Marshal.ReleaseComObject(xBook);
                }
                if (ConstSetting.xApp != null)
                {
                    ConstSetting.xApp.Quit();
                    if (Marshal.IsComObject(ConstSetting.xApp)) Marshal.ReleaseComObject(ConstSetting.xApp);
                }
            }
            catch
            { }
            finally
            {
                xSheet = null;
                xBook = null;
                ConstSetting.xApp = null;
            }
        }

        #endregion

        #region Property order

        /// <summary>
        /// Sort with names puts these four properties first in the given order and then applies the
        /// collection's default sort to the rest.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] newOrder = new string[] { // specify the properties you want in this order
                "FileName", 
                "SheetName", 
                "BeginColumn", 
                "BeginRow"
            };
            return TypeDescriptor.GetProperties(typeof(ExcelTable), attributes)
                .Sort(newOrder); // pass the ordering clause to the 2-parameter Sort method
        }

        #endregion
    }
}
