/*
 * Pairs a serial number with a SampleModel and converts between the model and a DataTable named
 * after that serial number. DataTableToModel replaces the model only when parsing succeeds, since
 * a throwing constructor leaves the field unassigned.
 */
using System.Data;

namespace LanroNo.DataModel
{
    public class Sensor
    {
        public SampleModel SampleModel;
        public string serialNumber;

        public Sensor(string serialNumber)
        {
            this.serialNumber = serialNumber;
            SampleModel = new SampleModel();
        }

        public DataTable GetDataTable()
        {
            DataTable table = SampleModel.ToDataTable();
            table.TableName = serialNumber;
            return table;
        }

        public void DataTableToModel(DataTable dt)
        {
            SampleModel = new SampleModel(ref dt);
        }
    }
}
