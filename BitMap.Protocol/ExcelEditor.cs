/*
 * Makes the property grid's file-name browse dialog list Excel workbooks (.xls, .xlsx) first, with
 * an all-files choice as a fallback.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BitMap.Protocol {
    public class ExcelEditor : FileNameEditor {
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "Excel Files (*.xls;*.xlsx)|*.xls;*.xlsx|All Files (*.*)|*.*";
        }
    }

}
