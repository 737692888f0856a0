/*
 * Writes DataSets to Excel workbooks and reads them back through a single ExcelOp shared by every
 * instance. Each instance keeps a target path under the DAQ Lookup Table folder, stamped with the
 * time of construction. GenerateSamplingSheets writes to that path or to a given one, then reports
 * the path through NewExcelFileCreatedEvent.
 */
namespace LanroNo.DataModel
{
    using System;
    using System.Data;

	public class ExcelInterOp
	{
        private static ExcelOp op = new ExcelOp();

        private string filename;
                   
        public event NewExcelFileCreatedEventHandler NewExcelFileCreatedEvent;

        public event DeSerializeFinishedEventHandler DeSerializeFinishedEvent;

        public ExcelInterOp()
        {
            NewExcelFileCreatedEvent += (file) =>
            {
            };
            DeSerializeFinishedEvent += () =>
            {
            };
            // The ExcelOp is static, so every constructed instance adds one more forwarding
            // handler to the same shared event.
            op.DeSerializeFinishedEvent += () =>
            {
                this.DeSerializeFinishedEvent();
            };

            DateTime now = DateTime.Now;
            filename = AppDomain.CurrentDomain.BaseDirectory + "DAQ Lookup Table\\"
            + string.Format("{0}-{1:00}-{2:00} {3:00}-{4:00}-{5:00} DAQ.xlsx", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }		

        public void GenerateSamplingSheets(DataSet dataset, string file)
        {
            // A null file picks a fresh timestamped name. Any other value, including an empty
            // string, is used as it is and also replaces the path used by later one-argument
            // calls.
            if (null == file)
            {
                DateTime now = DateTime.Now;
                this.filename = AppDomain.CurrentDomain.BaseDirectory + "DAQ Lookup Table\\"
                + string.Format("{0}-{1:00}-{2:00} {3:00}-{4:00}-{5:00} DAQ.xlsx", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
            else
            {
                this.filename = file;                
            }

            GenerateSamplingSheets(dataset);
        }

        public void GenerateSamplingSheets(DataSet dataset)
        {
            op.Serialize(this.filename, dataset, false);
            NewExcelFileCreatedEvent(this.filename);
        }

        public DataSet RetrieveDataSet(string file)
        {
            return op.DeSerialize(file);
        }

        public void SetValue(string sheetname, int col, int row, string data)
        {
        }		
	}
}
