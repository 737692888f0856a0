/*
 * Models one sensor map image and exposes it for editing in a PropertyGrid. Serialize reads or
 * writes the image in a fixed order: a header (map version, sensor ID, serial number, four dates,
 * IR frequency), four per-gas blocks, a reserved area and a checksum, then a gas-available bitmap.
 * For a Modbus device, only the header and the bitmap are read. IsModbusDevice must therefore be
 * set before reading, and through DataBitMapChanged it also decides which properties are shown or
 * read-only. Property setters keep the raw byte fields, the serial number and the visibility flags
 * in step, and CalculateChksum reserializes the image to compute the stored sum.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Text;

namespace BitMap.Protocol
{
    public class LarkMain : CommonSetting
    {
        /// <summary>
        /// Start of the four bytes that CalculateChksum leaves out of its byte sum.
        /// </summary>
        const int OffsetChecksum = 504;

        #region Fixed Firmware 0+1
        /// <summary>
        /// Raw image fields, kept as bytes in stream order; the string properties below convert to
        /// and from them.
        /// </summary>
        byte[] byMapVersion = new byte[4];
        BigEndianInt bySensorID = new BigEndianInt();
        byte[] bySerialNumber = new byte[16];
        byte[] byProduceDate = new byte[8];
        byte[] byWarrantyDate = new byte[8];
        byte[] byCalibDate = new byte[8];
        byte[] byUserCalibDate = new byte[8];
        BigEndianInt chFrequencyIR = new BigEndianInt();
        /// <summary>
        /// Per-gas blocks and their summaries. Entries stay null until Serialize reads an image or
        /// the constructor creates them.
        /// </summary>
        SensorBitMap[] sensorBitmap = new SensorBitMap[4];

        SimpleLarkGas[] simpleGas = new SimpleLarkGas[4];

        byte[] byReserved1 = new byte[220];
        byte[] byCheckSum = new byte[4];

        #endregion
        /// <summary>
        /// Editable view of one byte of chGasAvailableBitmap. The two are synced only in Serialize,
        /// the constructor and the SensorMap setter.
        /// </summary>
        LarkMainBitmap dataBitmap = new LarkMainBitmap(0xFF);

        SerialNumber sensorSN = null;

        BigEndianInt chGasAvailableBitmap = new BigEndianInt();

        public void Serialize(Stream stream, FileAccess access)
        {
            // The read order mirrors the write order below; if the layout changes, both paths must
            // change together.
            if (access == FileAccess.Read)
            {
                BinaryReader br = new BinaryReader(stream);
                br.Read(byMapVersion, 0, byMapVersion.Length);              //offset 0
                bySensorID.Deserialize(stream);
                br.Read(bySerialNumber, 0, bySerialNumber.Length);
                br.Read(byProduceDate, 0, byProduceDate.Length);
                br.Read(byWarrantyDate, 0, byWarrantyDate.Length);
                br.Read(byCalibDate, 0, byCalibDate.Length);
                br.Read(byUserCalibDate, 0, byUserCalibDate.Length);
                chFrequencyIR.Deserialize(stream);
                // Modbus devices supply only the header fields; the per-gas blocks, reserved area
                // and checksum are not in their stream, so placeholder objects are created
                // instead. Every map gets placeholder gas summaries until real ones are set.
                for (int i = 0; i < simpleGas.Length; i++)
                {
                    // Only null slots are filled, so summaries already assigned through Gas1 to
                    // Gas4 survive a later read.
                    if (simpleGas[i] == null)
                        simpleGas[i] = new SimpleLarkGas(false);
                }
                if (!IsModbusDevice)
                {
                    // Each slot's block is created if needed and then read in place; the checksum
                    // bytes are stored exactly as read.
                    for (int i = 0; i < sensorBitmap.Length; i++)
                    {
                        if (sensorBitmap[i] == null)
                            sensorBitmap[i] = new SensorBitMap();
                        sensorBitmap[i].Deserialize(stream);
                    }

                    br.Read(byReserved1, 0, byReserved1.Length);
                    br.Read(byCheckSum, 0, byCheckSum.Length);
                }
                else
                {
                    // These blocks are created but not read, so the Sensor getters and
                    // SerialNumberChanged never meet a null slot.
                    for (int i = 0; i < sensorBitmap.Length; i++)
                    {
                        if (sensorBitmap[i] == null)
                            sensorBitmap[i] = new SensorBitMap();
                    }
                }

                chGasAvailableBitmap.Deserialize(stream);

                // The 16 serial bytes, stripped of NUL and space padding, are parsed into the
                // SerialNumber object that the properties use.
                string strSerialNumber = BytesToString(bySerialNumber);
                sensorSN = SerialNumber.ConvertFrom(strSerialNumber);
                // Modbus reads take byte 3 of the available-gas value and other reads take byte 0,
                // while the write path below always stores into byte 0.
                dataBitmap.Bitmap = IsModbusDevice?chGasAvailableBitmap.BigUint2Byte[3]:chGasAvailableBitmap.BigUint2Byte[0];
                // Visibility is recomputed because the bitmap, the Modbus flag and the gas
                // subtypes may all have changed.
                DataBitMapChanged();
            }
            else if (access == FileAccess.Write)
            {
                // The serial bytes and the bitmap byte are refreshed from the editable objects
                // first, so the written bytes match what the grid shows.
                bySerialNumber = SensorSN.ToBytes();
                chGasAvailableBitmap.BigUint2Byte[0] = dataBitmap.Bitmap;
                // Only file targets get a new checksum; other streams receive byCheckSum as it
                // stands. CalculateChksum calls Serialize with a MemoryStream, so this test also
                // keeps that call from recursing.
                if (stream is FileStream)
                    CalculateChksum();
                BinaryWriter bw = new BinaryWriter(stream);
                bw.Write(byMapVersion);              //offset 0
                bySensorID.Serialize(stream);
                bw.Write(bySerialNumber);
                bw.Write(byProduceDate);
                bw.Write(byWarrantyDate);
                bw.Write(byCalibDate);
                bw.Write(byUserCalibDate);
                chFrequencyIR.Serialize(stream);
                for (int i = 0; i < sensorBitmap.Length; i++)
                {
                    sensorBitmap[i].Serialize(stream);
                }

                bw.Write(byReserved1);
                bw.Write(byCheckSum);

                chGasAvailableBitmap.Serialize(stream);
            }
        }

        /// <summary>
        /// With bReadFromFile true the object is left empty: the gas arrays hold nulls and the
        /// serial number is unset until Serialize reads an image. Call Serialize before using the
        /// properties.
        /// </summary>
        public LarkMain(bool bReadFromFile)
        {
            if (bReadFromFile)
            {
                return;
            }

            // Reading a buffer of 0xFF bytes sets every raw field to its all-ones empty marker and
            // creates the placeholder objects; the assignments below then set the defaults.
            MemoryStream stream = new MemoryStream();
            for (int i = 1; i < ConstSetting.SensorMapSize; ++i)
                stream.WriteByte(byte.MaxValue);
            stream.Seek(0, SeekOrigin.Begin);
            Serialize(stream, FileAccess.Read);

            // Three spaces followed by 'A'. BytesToString trims the spaces, so MapVersion reads
            // "A".
            byMapVersion[0] = byMapVersion[1] = byMapVersion[2] = 0x20;
            byMapVersion[3] = (byte)'A';


            // Fresh blocks replace the ones read from the 0xFF buffer.
            for (int i = 0; i < sensorBitmap.Length; i++)
            {
                sensorBitmap[i] = new SensorBitMap();
            }

            // As in a Modbus read, the editable bitmap takes byte 3 of the available-gas value.
            chGasAvailableBitmap.BigUint = 0xFFFFFFFE;
            dataBitmap.Bitmap = chGasAvailableBitmap.BigUint2Byte[3];

            // The production date and both calibration dates are today; the warranty date is today
            // moved by Postpone(1, 0, 0).
            var nowDate = BitMapDate.ConvertFrom(DateTime.Now);
            ProduceDate = nowDate.ToString();
            ManufactoryCalibrationDate = nowDate.ToString();
            UserCalibrationDate = nowDate.ToString();
            nowDate = nowDate.Postpone(1, 0, 0);
            WarrantyDate = nowDate.ToString();

            bySensorID.BigUint = 1;
            // Per the FrequencyIR description, 100 means 1 Hz.
            chFrequencyIR.BigUint = 100;
            sensorSN = new SerialNumber();
            DateTime nowTime = DateTime.Now;
            // These values come from appSettings keys; a missing key gives null.
            sensorSN.HardwareVersion = ConfigurationManager.AppSettings["hardware"];
            sensorSN.FirmwareVersion = ConfigurationManager.AppSettings["firmware"];
            sensorSN.ModelNumber = ConfigurationManager.AppSettings["modelNumber"];
            sensorSN.RunningWaterNO = ConfigurationManager.AppSettings["runningnumber"];
            // Years since 2000 and the month, each zero-padded to two digits; for example, 5 and 9
            // give "0509".
            sensorSN.YearMonth = string.Format("{0:D2}{1:D2}", nowTime.Year - 2000, nowTime.Month);
            // Assigning through the setter fills bySerialNumber and renames the blocks created
            // above, so sensorBitmap must be filled before this line.
            SensorSN = sensorSN;

            // With IsModbusDevice still false, this shows or hides Sensor1 to Sensor4 according to
            // the default bitmap bits.
            DataBitMapChanged();
        }

        #region Properties

        [Browsable(false)]
        public bool IsModbusDevice { get; set; }

        [Category(" Basic Info")]
        [DisplayName("Map Version")]
        [Description("A, B, C, D ")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string MapVersion
        {
            get { return BytesToString(byMapVersion); }
        }

        [Category(" Basic Info")]
        [TypeConverter(typeof(SensorIDConverter))]
        [Description("Sensor Classification. Defined in document S00-0000-002")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Sensor Type")]
        public string SensorType
        {
            get
            {
                // Linear search for the entry whose key equals the stored ID. An ID that is not in
                // the table, including the 0xFFFFFFFF empty marker, gives an empty string.
                foreach (KeyValuePair<byte, string> pair in TypeHelper.SensorTypeDict)
                {
                    if (pair.Key == bySensorID.BigUint)
                    {
                        return pair.Value;
                    }
                }
                return "";
            }
            set
            {
                // An empty choice stores the all-ones empty marker. A name not found in the table
                // leaves the ID unchanged, and if several entries share a name, the last one
                // enumerated wins.
                if (value == "")
                {
                    bySensorID.BigUint = 0xFFFFFFFF;
                    return;
                }
                foreach (KeyValuePair<byte, string> pair in TypeHelper.SensorTypeDict)
                {
                    if (pair.Value == value)
                    {
                        bySensorID.BigUint = pair.Key;
                    }
                }
            }
        }

        [TypeConverterAttribute(typeof(SerialNumberConverter))]
        [Browsable(false)]
        [Category(" Basic Info")]
        [DisplayName("Serial Number")]
        [Description("1st No. is hardware version. \n2nd and 3rd No. are firmware version. \n4th-7th No. are product model series number. \n8th-12th No. are running water No. \n13th to 16th No. are YYMM.")]
        public SerialNumber SensorSN
        {
            get
            {
                // Created on demand so the grid never receives null.
                if (sensorSN == null)
                {
                    sensorSN = new SerialNumber();
                }
                return sensorSN;
            }
            set
            {
                // Keeps the raw bytes and the per-gas file names in step with the new serial
                // number. SerialNumberChanged needs all four gas blocks to exist.
                sensorSN = value;
                bySerialNumber = sensorSN.ToBytes();
                SerialNumberChanged();
            }
        }

        [Category(" Basic Info")]
        [DisplayName("Gas 1")]
        [Description("Gas 1 information")]
        [Browsable(true)]
        [ReadOnly(false)]
        public SensorBitMap Sensor1
        {
            get
            {
                return sensorBitmap[0];
            }
            set
            {
                sensorBitmap[0] = value;
                // Setting NeedRefresh to true also flags SensorMap and SensorSN, so the next read
                // of NeedRefresh reruns DataBitMapChanged and SerialNumberChanged. The other
                // Sensor and Gas setters behave the same way.
                NeedRefresh = true;
            }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 2")]
        [Description("Gas 2 information")]
        [Browsable(true)]
        [ReadOnly(false)]
        public SensorBitMap Sensor2
        {
            get
            {
                return sensorBitmap[1];
            }
            set
            {
                sensorBitmap[1] = value;
                NeedRefresh = true;
            }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 3")]
        [Description("Gas 3 information")]
        [Browsable(true)]
        [ReadOnly(false)]
        public SensorBitMap Sensor3
        {
            get
            {
                return sensorBitmap[2];
            }
            set
            {
                sensorBitmap[2] = value;
                NeedRefresh = true;
            }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 4")]
        [Description("Gas 4 information")]
        [Browsable(true)]
        [ReadOnly(false)]
        public SensorBitMap Sensor4
        {
            get
            {
                return sensorBitmap[3];
            }
            set
            {
                sensorBitmap[3] = value;
                NeedRefresh = true;
            }
        }

        [Category(" Basic Info")]
        [DisplayName("Gas Available BitMap")]
        [Description("Gas Available BitMap")]
        [Browsable(true)]
        [ReadOnly(false)]
        public LarkMainBitmap SensorMap
        {
            get
            {
                return dataBitmap;
            }
            set
            {
                // The new bitmap must be stored before DataBitMapChanged runs, because that method
                // reads its bits. Its byte goes into byte 0 of the available-gas value, matching
                // the write path.
                dataBitmap = value;
                chGasAvailableBitmap.BigUint2Byte[0] = dataBitmap.Bitmap;
                DataBitMapChanged();
                NeedRefresh = true;
            }
        }

        [Editor(typeof(MyDateTimeEditor), typeof(UITypeEditor))]
        [Category(" Basic Info")]
        [Description("YYYYMMDD.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Produce Date")]
        public string ProduceDate
        {
            get
            {
                // Dates are kept as raw bytes: the setter parses the text through BitMapDate and
                // stores its bytes, and the getter formats them with TypeHelper. The other date
                // properties follow the same pattern.
                return TypeHelper.ConvertToString(byProduceDate);
            }
            set
            {
                byProduceDate = BitMapDate.ConvertFrom(value).ToBytes();
            }
        }

        [Editor(typeof(MyDateTimeEditor), typeof(UITypeEditor))]
        [Category(" Basic Info")]
        [Description("YYYYMMDD.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Warranty Expire Date")]
        public string WarrantyDate
        {
            get
            {
                return TypeHelper.ConvertToString(byWarrantyDate);
            }
            set
            {
                byWarrantyDate = BitMapDate.ConvertFrom(value).ToBytes();
            }
        }

        [Editor(typeof(MyDateTimeEditor), typeof(UITypeEditor))]
        [Category(" Basic Info")]
        [Description("YYYYMMDD.")]
        [Browsable(false)]
        [ReadOnly(false)]
        [DisplayName("Manufactory Calibration Date")]
        public string ManufactoryCalibrationDate
        {
            get
            {
                return TypeHelper.ConvertToString(byCalibDate);
            }
            set
            {
                byCalibDate = BitMapDate.ConvertFrom(value).ToBytes();
            }
        }

        [Editor(typeof(MyDateTimeEditor), typeof(UITypeEditor))]
        [Category(" Basic Info")]
        [Description("YYYYMMDD.")]
        [Browsable(false)]
        [ReadOnly(false)]
        [DisplayName("User Calibration Date")]
        public string UserCalibrationDate
        {
            get
            {
                return TypeHelper.ConvertToString(byUserCalibDate);
            }
            set
            {
                byUserCalibDate = BitMapDate.ConvertFrom(value).ToBytes();
            }
        }

        [Category(" Basic Info")]
        [Description("100 means 1Hz, 10000 means 100Hz.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("IR source modulation frequency")]
        public string FrequencyIR
        {
            // uint.MaxValue shows as an empty string, and an empty entry stores uint.MaxValue.
            // Other text goes through uint.Parse, so "100" stores 100 and non-numeric text throws.
            get { return MyToString(chFrequencyIR.BigUint); }
            set { chFrequencyIR.BigUint = ToUint(value); }
        }

        [Category(" Basic Info")]
        [DisplayName("Gas 1")]
        [Description("Gas 1 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public SimpleLarkGas Gas1
        {
            // Gas1 and SimpleGas1 share the label "Gas 1". In Modbus mode DataBitMapChanged shows
            // only one of them, depending on whether the subtype is REF; the same holds for gases
            // 2 to 4.
            get { return simpleGas[0]; }
            set { simpleGas[0] = value; NeedRefresh = true; }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 1")]
        [Description("Gas 1 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string SimpleGas1
        {
            // Text-only view of the same summary; the empty setter discards any edit.
            get { return simpleGas[0].ToString(); }
            set { }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 2")]
        [Description("Gas 2 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public SimpleLarkGas Gas2
        {
            get { return simpleGas[1]; }
            set { simpleGas[1] = value; NeedRefresh = true; }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 2")]
        [Description("Gas 2 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string SimpleGas2
        {
            get { return simpleGas[1].ToString(); }
            set { }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 3")]
        [Description("Gas 3 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public SimpleLarkGas Gas3
        {
            get { return simpleGas[2]; }
            set { simpleGas[2] = value; NeedRefresh = true; }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 3")]
        [Description("Gas 3 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string SimpleGas3
        {
            get { return simpleGas[2].ToString(); }
            set { }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 4")]
        [Description("Gas 4 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public SimpleLarkGas Gas4
        {
            get { return simpleGas[3]; }
            set { simpleGas[3] = value; NeedRefresh = true; }
        }
        [Category(" Basic Info")]
        [DisplayName("Gas 4")]
        [Description("Gas 4 information")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string SimpleGas4
        {
            get { return simpleGas[3].ToString(); }
            set { }
        }




        [Browsable(false)]
        public bool FirstIsREF
        {
            get
            {
                // True only when the first summary's subtype is exactly "REF"; simpleGas[0] must
                // already exist.
                return this.simpleGas[0].SensorSubType == "REF";
            }
        }
        #endregion




        #region Public functions
        public void DataBitMapChanged()
        {
            // Modbus layout: the per-gas blocks and the map version are hidden. Each gas shows its
            // full summary, or its text summary when the subtype is REF, and the header fields and
            // the bitmap become read-only.
            if (IsModbusDevice)
            {
                SetPropertyVisibility(this, "Sensor1", false);
                SetPropertyVisibility(this, "Sensor2", false);
                SetPropertyVisibility(this, "Sensor3", false);
                SetPropertyVisibility(this, "Sensor4", false);
                SetPropertyVisibility(this, "MapVersion", false);

                SetPropertyVisibility(this, "Gas1", simpleGas[0].SensorSubType != "REF");
                SetPropertyVisibility(this, "SimpleGas1", simpleGas[0].SensorSubType == "REF");

                SetPropertyVisibility(this, "Gas2", simpleGas[1].SensorSubType != "REF");
                SetPropertyVisibility(this, "SimpleGas2", simpleGas[1].SensorSubType == "REF");

                SetPropertyVisibility(this, "Gas3", simpleGas[2].SensorSubType != "REF");
                SetPropertyVisibility(this, "SimpleGas3", simpleGas[2].SensorSubType == "REF");

                SetPropertyVisibility(this, "Gas4", simpleGas[3].SensorSubType != "REF");
                SetPropertyVisibility(this, "SimpleGas4", simpleGas[3].SensorSubType == "REF");
                SetPropertyReadOnly(this, "SensorType", true);
                SetPropertyReadOnly(this, "ProduceDate", true);
                SetPropertyReadOnly(this, "WarrantyDate", true);
                SetPropertyReadOnly(this, "ManufactoryCalibrationDate", true);
                SetPropertyReadOnly(this, "UserCalibrationDate", true);

                SetPropertyReadOnly(this, "FrequencyIR", true);
                SetPropertyReadOnly(this, "SensorMap", true);
            }
            else
            {
                // File layout: Sensor n is shown exactly when bit n-1 of the bitmap is Available.
                // This branch changes only Sensor1 to Sensor4, so Gas/SimpleGas visibility and any
                // read-only flags set earlier in Modbus mode stay as they are.
                SetPropertyVisibility(this, "Sensor1", SensorMap.Bit00 == EnumAvailable.Available);
                SetPropertyVisibility(this, "Sensor2", SensorMap.Bit01 == EnumAvailable.Available);
                SetPropertyVisibility(this, "Sensor3", SensorMap.Bit02 == EnumAvailable.Available);
                SetPropertyVisibility(this, "Sensor4", SensorMap.Bit03 == EnumAvailable.Available);
            }
        }


        public void SerialNumberChanged()
        {
            for (int i = 0; i < sensorBitmap.Length; i++)
            {
                
                // Names each block after its position and the serial number; for example, the
                // first block with serial text S becomes "GAS1_S.BIN". The field is used directly,
                // so sensorSN must already be set.
                sensorBitmap[i].BitmapName = "GAS" + (i + 1).ToString() + "_" + sensorSN.ToString() + ".BIN";
            }
        }


        public void CalculateChksum()
        {
            MemoryStream stream = new MemoryStream();
            // The image is serialized into memory together with the current checksum bytes, which
            // the loop below skips.
            Serialize(stream, FileAccess.Write);
            // GetBuffer returns the whole internal buffer, which can be longer than the data
            // written. The unused tail is zero and adds nothing to the sum.
            byte[] dataBuffer = stream.GetBuffer();

            uint uCheckSumTemp = 0;
            // A plain byte sum in a uint that wraps silently on overflow; for example, bytes 1, 2
            // and 3 give 6. The four bytes from OffsetChecksum onward are skipped, so the old
            // checksum value does not affect the new one.
            for (int i = 0; i < dataBuffer.Length; ++i)
            {
                if (OffsetChecksum != i
                    && OffsetChecksum + 1 != i
                    && OffsetChecksum + 2 != i
                    && OffsetChecksum + 3 != i)
                    uCheckSumTemp += dataBuffer[i];
            }
            // Stored in the machine's byte order through BitConverter, not through BigEndianInt,
            // and written out on the next Serialize write.
            byCheckSum = BitConverter.GetBytes(uCheckSumTemp);
        }
        #endregion

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Fixes the grid order: the listed properties come first in this order, and any other
            // property follows, sorted by name.
            string[] needPropertyList = { "MapVersion",
                                            "SensorType",
                                            "SensorSN",
                                            "ProduceDate",
                                            "WarrantyDate",
                                            "ManufactoryCalibrationDate",
                                            "UserCalibrationDate",
                                            "FrequencyIR",
                                            "SensorMap",
                                            "Sensor1",
                                            "Sensor2",
                                            "Sensor3",
                                            "Sensor4",
                                            "Gas1",
                                            "SimpleGas1",
                                            "Gas2",
                                            "SimpleGas2",
                                            "Gas3",
                                            "SimpleGas3",
                                            "Gas4",
                                            "SimpleGas4"
            };

            // Descriptors are taken for the runtime type and filtered by the attributes the grid
            // passes in.
            return TypeDescriptor.GetProperties(GetType(), attributes).Sort(needPropertyList);
        }
    }
}
