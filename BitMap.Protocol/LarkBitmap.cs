/*
 * Groups one main record with four gas records for display: the constructor numbers each gas from
 * 1, and assigning Main copies its sensor type, serial and per-sensor subtype into all four gases.
 * Gas1 to Gas4 read or replace fixed array slots 0 to 3.
 */
using System.Windows.Forms;

namespace BitMap.Protocol
{
	/// <summary>
	/// UI显示数据集合
	/// </summary>
	public class LarkBitmap : MyCustomTypeDescriptor
	{
		private LarkMain larkMain;
		private LarkGas[] larkGas = new LarkGas[4];

		public LarkBitmap(bool bReadFromFile)
		{
			larkMain = new LarkMain(bReadFromFile);

			larkGas = new LarkGas[4];
			for (int i = 0; i < larkGas.Length; ++i)
			{
				larkGas[i] = new LarkGas(bReadFromFile);
				// Numbers are 1-based strings, so index 0 becomes "1".
				larkGas[i].GasNumber = (i + 1).ToString();
			}

		}

		public LarkMain Main
		{
			get
			{
				return larkMain;
			}
			set
			{
				larkMain = value;
				// Values are copied once here, so a gas later assigned through Gas1 to Gas4 does
				// not receive them.
				for (int i = 0; i < larkGas.Length; ++i)
				{
					larkGas[i].GasNumber = (i + 1).ToString();
					larkGas[i].SensorType = larkMain.SensorType;
					larkGas[i].SensorSN = larkMain.SensorSN.ToString();
				}
				// Sensor1 to Sensor4 map to array indexes 0 to 3.
				if (larkGas.Length >= 1) larkGas[0].SensorSubType = larkMain.Sensor1.SensorSubType;
				if (larkGas.Length >= 2) larkGas[1].SensorSubType = larkMain.Sensor2.SensorSubType;
				if (larkGas.Length >= 3) larkGas[2].SensorSubType = larkMain.Sensor3.SensorSubType;
				if (larkGas.Length >= 4) larkGas[3].SensorSubType = larkMain.Sensor4.SensorSubType;
			}
		}

		public int GasNumber
		{
			get
			{
				// Returns the count of gas slots, not any gas's own number.
				return larkGas.Length;
			}
		}

		public LarkGas Gas1
		{
			get
			{
				return larkGas[0];
			}
			set
			{
				larkGas[0] = value;
			}
		}

		public LarkGas Gas2
		{
			get
			{
				return larkGas[1];
			}
			set
			{
				larkGas[1] = value;
			}
		}

		public LarkGas Gas3
		{
			get
			{
				return larkGas[2];
			}
			set
			{
				larkGas[2] = value;
			}
		}

		public LarkGas Gas4
		{
			get
			{
				return larkGas[3];
			}
			set
			{
				larkGas[3] = value;
			}
		}
	}
}
