/*
 * Minimal ISensor implementation backed by plain fields; ToString prints the SID and name in
 * brackets.
 */
namespace LanroNo.DataModel
{
    public class SensorSimulator : ISensor
    {
        private uint sid;

        public uint SID 
        {
            get { return sid;}
            set { sid = value; }
        }

        private string sname;
        public string SName
        {
            get { return sname; }
            set { sname = value; }
        }

        public override string ToString()
        {
            return "[Simulator Sid=" + sid + ", Sname=" + sname + "]";
        }
    }
}
