/*
 * Holds one set of sampling settings as plain settable properties with no logic.
 */
namespace LanroNo.DataModel
{
	public class DaqSetting
	{
		public uint ChamberTemporature001K { get; set; }
		public uint ConcentrationPPM { get; set; }
		public double Duration { get; set; }
		public System.DateTime SampleTime { get; set; }
        public uint SampleNumber { get; set; }
	}
}
