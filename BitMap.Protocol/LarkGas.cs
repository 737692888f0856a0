/*
 * Holds one gas entry of a sensor map as a property-grid object and converts it to and from a
 * fixed binary layout: four checksummed sections followed by four gas compensation blocks.
 * Serialize with Read fills the raw fields in file order, decrypts the table block when the flag
 * asks for it, rebuilds the editable Table4Gas views and sets which calibration properties are
 * visible. Serialize with Write copies edits from those views back into the raw arrays, recomputes
 * checksums for file targets and writes the same order. The lookup data exists twice in memory, as
 * eight split tables and one combined 9 by 64 grid, kept in step by ConvertToAllTable and
 * ConvertFromAllTable. A new object gets its contents either from a following read or from
 * NewLarkGas, which reads an all-0xFF stream and then sets defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using System.Drawing;

namespace BitMap.Protocol
{
    /// <summary>
    /// Serialize with FileAccess.Read or Write is the only path between these fields and the binary
    /// form. The properties below only read and write the raw fields in memory. The row and column
    /// count setters are the exception: they also run a write to Stream.Null so that table edits
    /// reach the raw arrays before the views are rebuilt.
    /// </summary>
    [TypeConverter(typeof(LarkGasConverter))]
    [Serializable()]
    public class LarkGas : MyCustomTypeDescriptor, IBitMapWriter
    {
        /// <summary>
        /// Fixed table width. Every table block holds 8 columns whatever byTableColumnNumber says,
        /// and the column count setter clamps to this value.
        /// </summary>
        const uint MaxColumn = 8;
        /// <summary>
        /// Fixed table height. It is used for the array sizes, the combined grid layout and the row
        /// count clamp in TableRowNumber.
        /// </summary>
        const uint MaxRow = 20;
        /// <summary>
        /// The leading space or no-break space on category names changes how the property grid
        /// sorts categories. The same strings must be used in the Category attributes.
        /// </summary>
        List<string> categorys = new List<string>(new string[] { " Basic Info", " Lookup Table", " User Calibration Data",
        "\x00A0"+"Manufactory Calibration Data", "\x00A0" + "X$ Gas Compensation",});
        /// <summary>
        /// Four raw characters, read and written as bytes with no conversion. Only MapVersion
        /// interprets them, and it turns 0xFF bytes into trimmed NULs.
        /// </summary>
        byte[] byMapVersion = new byte[4];
        /// <summary>
        /// Matched against the byte keys of TypeHelper.SensorTypeDict by SensorType. A value with
        /// no matching key shows as an empty string but is kept and written back unchanged.
        /// </summary>
        BigEndianInt bySensorID = new BigEndianInt();
        /// <summary>
        /// Sixteen raw bytes, parsed into sensorSN on read. When encryption Bit01 is set, these
        /// same bytes are the XXTEA key, so changing the serial number also changes the key used
        /// for the table block on the next encrypted write.
        /// </summary>
        byte[] bySerialNumber = new byte[16];
        /// <summary>
        /// The gas number. Its text goes into every Table4Gas name and, with a letter appended,
        /// into each gas compensation table name.
        /// </summary>
        BigEndianInt byGasIndex = new BigEndianInt();
        BigEndianInt bySensorSubID = new BigEndianInt();
        /// <summary>
        /// Twelve bytes written only by the SensorSubType setter, as the sub type name
        /// right-aligned with spaces. The read path copies them without looking at them.
        /// </summary>
        byte[] byGasName = new byte[12];
        /// <summary>
        /// The range, alarm, drift, divide, resolution, decimal point, minimum calibration and
        /// warmup values are plain unsigned numbers edited as text through CommonSetting.MyToString
        /// and ToUint. Only the two ranges and the minimum calibration value are checked against
        /// each other.
        /// </summary>
        BigEndianInt byRange1 = new BigEndianInt();
        BigEndianInt byRange2 = new BigEndianInt();
        BigEndianInt byAlarmLimit1 = new BigEndianInt();
        BigEndianInt byAlarmLimit2 = new BigEndianInt();
        BigEndianInt byAlarmSTEL = new BigEndianInt();
        BigEndianInt byAlarmTWA = new BigEndianInt();
        /// <summary>
        /// Only a stored 0 counts as positive. See SignalPolarity.
        /// </summary>
        BigEndianInt bySignalPolarity = new BigEndianInt();
        BigEndianInt byDriftAlarm = new BigEndianInt();
        BigEndianInt byDivideFactor = new BigEndianInt();
        BigEndianInt byResolution = new BigEndianInt();
        BigEndianInt byDecimalPoint = new BigEndianInt();
        /// <summary>
        /// A 1-based index into GasCalcTypeConverter.GasCalcType. The setter stores 0xFFFFFFFF when
        /// the name is not in that list.
        /// </summary>
        BigEndianInt byCalibrationType = new BigEndianInt();
        BigEndianInt byMinimumCalibrationValue = new BigEndianInt();
        BigEndianInt byWarmupTime = new BigEndianInt();
        /// <summary>
        /// Each compensation type code is a dictionary key held as decimal text by its converter.
        /// In the file, each type code is followed by five float coefficients.
        /// </summary>
        BigEndianInt byTempCompensationTypeZero = new BigEndianInt();
        /// <summary>
        /// Coefficients A to E sit in slots 0 to 4. BinaryReader and BinaryWriter handle them as
        /// little-endian IEEE singles on every platform, 20 bytes for the five.
        /// </summary>
        float[] fTempCompensationCoefficientsZero = new float[5];
        BigEndianInt byTempCompensationTypeSensitivity = new BigEndianInt();
        /// <summary>
        /// Sensitivity coefficients F, G, H, J and K sit in slots 0 to 4, stored in the same
        /// 20-byte float form.
        /// </summary>
        float[] fTempCompensationCoefficientsSensitivity = new float[5];
        BigEndianInt byHumidityCompensationType = new BigEndianInt();
        /// <summary>
        /// Humidity coefficients M, N, P, Q and R sit in slots 0 to 4, stored in the same 20-byte
        /// float form.
        /// </summary>
        float[] fHumidityCompensationCoefficients = new float[5];
        /// <summary>
        /// Reserved sizes pad each section to a fixed length (see CalculateChksum). Changing any
        /// field size moves every checksum offset.
        /// </summary>
        byte[] byReserved1 = new byte[336];
        /// <summary>
        /// On read this is stored as found. CalculateChksum replaces it only before a write to a
        /// FileStream.
        /// </summary>
        byte[] byCheckSum1 = new byte[4];
        /// <summary>
        /// Only byte 0 maps to encryptionBitmap. The other three bytes are kept as read and are
        /// written back, and they still count in the byte sum used for encrypted output.
        /// </summary>
        BigEndianInt byEncryptionFlag = new BigEndianInt();
        /// <summary>
        /// Thirty-two key bytes. When Bit01 is clear, the first 16 are the XXTEA key. NewLarkGas
        /// clears it, and the EncryptionKey setter copies ASCII text over its start.
        /// </summary>
        byte[] byEncryptionKey = new byte[32];
        /// <summary>
        /// The stored row count, clamped to 1 through 20 by its setter. It sets only the displayed
        /// row count of the concentration table. Twenty rows are always read and written.
        /// </summary>
        BigEndianInt byTableRowNumber = new BigEndianInt();
        /// <summary>
        /// The stored column count, clamped to 1 through 8 by its setter. The block always holds 8
        /// columns per row.
        /// </summary>
        BigEndianInt byTableColumnNumber = new BigEndianInt();
        /// <summary>
        /// Table arrays are always full size (8 columns by 20 rows), whatever the stored row and
        /// column counts.
        /// </summary>
        uint[] intChamberTemp = new uint[MaxColumn];
        uint[] intDetectorTemp = new uint[MaxColumn];
        uint[] intIRSourceKey = new uint[MaxColumn];
        /// <summary>
        /// One concentration per table row. The combined grid repeats it in the first column of
        /// each detect, reference and B1 row.
        /// </summary>
        uint[] intConcentrations = new uint[MaxRow];
        /// <summary>
        /// Row-major storage. The cell at row i, column j is at j + i*8, so the 20 rows take 160
        /// cells.
        /// </summary>
        uint[] intTableDetect = new uint[MaxColumn * MaxRow];
        uint[] intTableReference = new uint[MaxColumn * MaxRow];
        /// <summary>
        /// A single row of 8 values with no concentration column, placed in row 43 of the combined
        /// grid.
        /// </summary>
        uint[] intTableB01 = new uint[MaxColumn];
        uint[] intTableB1 = new uint[MaxColumn * MaxRow];
        /// <summary>
        /// Part of the 2520-byte table block, so these reserved bytes are encrypted along with the
        /// tables when Bit00 is clear.
        /// </summary>
        byte[] byReserved2 = new byte[384];
        /// <summary>
        /// Holds either the plain sum from CalculateChksum or, for encrypted file output, the sum
        /// over the flag, the key and the ciphertext computed in Serialize.
        /// </summary>
        byte[] byCheckSum2 = new byte[4];
        /// <summary>
        /// Only byte 0 feeds userCalBitmap. The write path copies it back from userCalBitmap before
        /// anything is written.
        /// </summary>
        BigEndianInt byUserCaliBitmap = new BigEndianInt();
        /// <summary>
        /// Six signed values per calibration point. The zero set comes first, then each span value
        /// followed by its own six values, all written as little-endian ints by BinaryWriter.
        /// </summary>
        int[] intUserCaliDataZero = new int[6];
        /// <summary>
        /// Span values are signed ints edited directly in the grid. No property checks that they
        /// are nonzero or in increasing order.
        /// </summary>
        int intUserCaliSpan1;
        int[] intUserCaliDataSpan1 = new int[6];
        int intUserCaliSpan2;
        int[] intUserCaliDataSpan2 = new int[6];
        int intUserCaliSpan3;
        int[] intUserCaliDataSpan3 = new int[6];
        int intUserCaliSpan4;
        int[] intUserCaliDataSpan4 = new int[6];
        int intUserCaliSpan5;
        int[] intUserCaliDataSpan5 = new int[6];
        /// <summary>
        /// Pads the user section. The bitmap and data take 4 + 24 + 5 * 28 = 168 bytes, plus 340
        /// reserved bytes gives 508. The 4-byte checksum then ends the section at 512.
        /// </summary>
        byte[] byReserved3 = new byte[340];
        byte[] byCheckSum3 = new byte[4];
        /// <summary>
        /// Plays the same role as byUserCaliBitmap for the manufactory section. Only byte 0 is tied
        /// to factoryCalBitmap.
        /// </summary>
        BigEndianInt byManufactoryCaliBitmap = new BigEndianInt();
        int[] intManufactoryCaliDataZero = new int[6];
        int intManufactoryCaliSpan1;
        int[] intManufactoryCaliDataSpan1 = new int[6];
        int intManufactoryCaliSpan2;
        int[] intManufactoryCaliDataSpan2 = new int[6];
        int intManufactoryCaliSpan3;
        int[] intManufactoryCaliDataSpan3 = new int[6];
        int intManufactoryCaliSpan4;
        int[] intManufactoryCaliDataSpan4 = new int[6];
        int intManufactoryCaliSpan5;
        int[] intManufactoryCaliDataSpan5 = new int[6];
        /// <summary>
        /// The same padding as byReserved3, so the manufactory section also ends after 512 bytes.
        /// </summary>
        byte[] byReserved4 = new byte[340];
        byte[] byCheckSum4 = new byte[4];
        /// <summary>
        /// Four blocks that follow the fourth section. Each one reads and writes itself and keeps
        /// its own checksum. Elements are null until the first read creates them.
        /// </summary>
        GasCompensation[] gasCompensation = new GasCompensation[4];

        /// <summary>
        /// Starts as 0xFF. Every read overwrites its Bitmap from the stored byte, and the
        /// UserCaliBitmap setter can replace the object.
        /// </summary>
        UserCalBitmap userCalBitmap = new UserCalBitmap(0xFF);
        FactoryCalBitmap factoryCalBitmap = new FactoryCalBitmap(0xFF);
        /// <summary>
        /// Mirrors byte 0 of byEncryptionFlag. Bit00 chooses whether the table block is encrypted,
        /// and Bit01 chooses where the key comes from.
        /// </summary>
        EncryptionBitmap encryptionBitmap = new EncryptionBitmap(0xFF);

        /// <summary>
        /// The combined 9 by 64 grid shown as All Lookup Tables. ConvertToAllTable rebuilds it from
        /// the split views, and ConvertFromAllTable splits it back.
        /// </summary>
        Table4Gas tableLookup = new Table4Gas();
        /// <summary>
        /// The split views hold the same bits as the raw uint arrays, as signed ints. Grid edits
        /// land here and reach the raw arrays only at the start of a write.
        /// </summary>
        Table4Gas tableChamberTemp = new Table4Gas();
        Table4Gas tableDetectorTemp = new Table4Gas();
        Table4Gas tableIRSourceKey = new Table4Gas();
        Table4Gas tableConcentrations = new Table4Gas();
        Table4Gas tableTableDetect = new Table4Gas();
        Table4Gas tableTableReference = new Table4Gas();
        Table4Gas tableTableB01 = new Table4Gas();
        Table4Gas tableTableB1 = new Table4Gas();

        /// <summary>
        /// Handles both directions. Read fills the fields in file order and then rebuilds the
        /// views. Write copies the views back, updates the checksums for FileStream targets and
        /// writes the same order. Any other FileAccess value, such as ReadWrite, does nothing. The
        /// stream must be positioned at the start of this gas, and it is left just after the last
        /// gas compensation block.
        /// </summary>
        public void Serialize(Stream stream, FileAccess access)
        {
            if (access == FileAccess.Read)
            {
                // The reader is not disposed, because disposing a BinaryReader also closes the
                // stream, which the caller owns. The reader and the Deserialize calls move the
                // same stream position, so the statement order below is the file layout.
                BinaryReader reader = new BinaryReader(stream);
                reader.Read(byMapVersion, 0, byMapVersion.Length);
                bySensorID.Deserialize(stream);
                reader.Read(bySerialNumber, 0, bySerialNumber.Length);
                // The serial text is parsed into sensorSN right away so SensorSN shows the loaded
                // value. The raw bytes are kept as read, and they are what the write path emits.
                sensorSN = SerialNumber.ConvertFrom(CommonSetting.BytesToString(bySerialNumber));
                byGasIndex.Deserialize(stream);
                bySensorSubID.Deserialize(stream);
                reader.Read(byGasName, 0, byGasName.Length);
                byRange1.Deserialize(stream);
                byRange2.Deserialize(stream);
                byAlarmLimit1.Deserialize(stream);
                byAlarmLimit2.Deserialize(stream);
                byAlarmSTEL.Deserialize(stream);
                byAlarmTWA.Deserialize(stream);
                bySignalPolarity.Deserialize(stream);
                byDriftAlarm.Deserialize(stream);
                byDivideFactor.Deserialize(stream);
                byResolution.Deserialize(stream);
                byDecimalPoint.Deserialize(stream);
                byCalibrationType.Deserialize(stream);
                byMinimumCalibrationValue.Deserialize(stream);
                byWarmupTime.Deserialize(stream);
                byTempCompensationTypeZero.Deserialize(stream);
                for (int i = 0; i < fTempCompensationCoefficientsZero.Length; i++)
                {
                    // Each ReadSingle takes four bytes as a little-endian float, so the five
                    // coefficients take 20 bytes.
                    fTempCompensationCoefficientsZero[i] = reader.ReadSingle();
                }
                byTempCompensationTypeSensitivity.Deserialize(stream);
                for (int i = 0; i < fTempCompensationCoefficientsSensitivity.Length; i++)
                {
                    fTempCompensationCoefficientsSensitivity[i] = reader.ReadSingle();
                }
                byHumidityCompensationType.Deserialize(stream);
                for (int i = 0; i < fHumidityCompensationCoefficients.Length; i++)
                {
                    fHumidityCompensationCoefficients[i] = reader.ReadSingle();
                }
                // Reserved bytes are kept, not skipped, so whatever the area holds is written back
                // unchanged on the next write.
                reader.Read(byReserved1, 0, byReserved1.Length);
                // Kept only to be written back. A later write to a FileStream replaces it through
                // CalculateChksum, while writes to other streams reuse the value read here.
                reader.Read(byCheckSum1, 0, byCheckSum1.Length);

                byEncryptionFlag.Deserialize(stream);
                // Only the lowest-addressed byte of the 32-bit flag carries the bitmap bits. The
                // write path copies it back the same way before serializing.
                encryptionBitmap.Bitmap = byEncryptionFlag.BigUint2Byte[0];
                // The key is read before the table block because it sits in front of it, and the
                // decryption below needs it.
                reader.Read(byEncryptionKey, 0, byEncryptionKey.Length);
                // A clear Bit00 means the table block is XXTEA-encrypted in the file. With 0xFF
                // (erased) data, Bit00 is set and the plain branch below is taken.
                if (encryptionBitmap.Bit00 == 0)
                {
                    // 2520 bytes is the whole table block: the row and column counts, 532 uint
                    // cells (2128 bytes) and the 384 reserved bytes, if each BigEndianInt takes 4
                    // bytes. The same length is encrypted on write, so both sides must change
                    // together.
                    byte[] bytes = new byte[2520];
                    // After these 2520 bytes the outer stream sits on byCheckSum2, which is read
                    // after both branches.
                    stream.Read(bytes, 0, bytes.Length);
                    // Only 16 bytes of key material are used. When Bit01 is clear they come from
                    // the first 16 of the 32 stored key bytes; when it is set they come from the
                    // first 16 serial number bytes. This must match the key choice in the write
                    // path.
                    byte[] key = new byte[16];
                    if (encryptionBitmap.Bit01 == 0)
                    {
                        for (int b = 0; b < key.Length; b++)
                        {
                            key[b] = byEncryptionKey[b];
                        }
                    }
                    else
                    {
                        for (int b = 0; b < key.Length; b++)
                        {
                            key[b] = bySerialNumber[b];
                        }
                    }
                    // Decrypts with the 16-byte key chosen above. The write path must encrypt with
                    // the same rule and key for a later read to parse the tables.
                    byte[] buff = XXTEA.Decrypt(bytes, key);

                    // The decrypted block is parsed from its own stream, so the outer stream
                    // position has already moved past the whole 2520-byte block.
                    MemoryStream ms = new MemoryStream();
                    ms.Write(buff, 0, buff.Length);
                    ms.Seek(0, SeekOrigin.Begin);
                    // A second reader over the decrypted copy. It parses with the same
                    // little-endian rules that the plain branch applies to the file.
                    BinaryReader reader2 = new BinaryReader(ms);
                    // The row and column counts are the first 8 bytes of the block, so they are
                    // encrypted too when Bit00 is clear.
                    byTableRowNumber.Deserialize(ms);
                    byTableColumnNumber.Deserialize(ms);
                    // Arrays are read in the fixed order chamber, detector, IR source,
                    // concentrations, detect, reference, B01, B1. Both write branches and the
                    // plain read branch must keep this order.
                    for (int i = 0; i < intChamberTemp.Length; i++)
                    {
                        intChamberTemp[i] = reader2.ReadUInt32();
                    }
                    for (int i = 0; i < intDetectorTemp.Length; i++)
                    {
                        intDetectorTemp[i] = reader2.ReadUInt32();
                    }
                    for (int i = 0; i < intIRSourceKey.Length; i++)
                    {
                        intIRSourceKey[i] = reader2.ReadUInt32();
                    }
                    for (int i = 0; i < intConcentrations.Length; i++)
                    {
                        intConcentrations[i] = reader2.ReadUInt32();
                    }
                    for (int i = 0; i < intTableDetect.Length; i++)
                    {
                        intTableDetect[i] = reader2.ReadUInt32();
                    }
                    for (int i = 0; i < intTableReference.Length; i++)
                    {
                        intTableReference[i] = reader2.ReadUInt32();
                    }
                    for (int i = 0; i < intTableB01.Length; i++)
                    {
                        intTableB01[i] = reader2.ReadUInt32();
                    }
                    for (int i = 0; i < intTableB1.Length; i++)
                    {
                        intTableB1[i] = reader2.ReadUInt32();
                    }
                    // The reserved padding is inside the encrypted block, so it is recovered here
                    // in plain form and rewritten on the next write.
                    reader2.Read(byReserved2, 0, byReserved2.Length);
                }
                else
                {
                    // The plain layout is field for field the same as the decrypted one. Any
                    // change to one branch must be made in the other and in both write branches.
                    byTableRowNumber.Deserialize(stream);
                    byTableColumnNumber.Deserialize(stream);
                    // Full 8-wide and 20-high arrays are read whatever the stored counts say, so
                    // the block stays 2520 bytes and the later offsets do not depend on the
                    // counts.
                    for (int i = 0; i < intChamberTemp.Length; i++)
                    {
                        intChamberTemp[i] = reader.ReadUInt32();
                    }
                    for (int i = 0; i < intDetectorTemp.Length; i++)
                    {
                        intDetectorTemp[i] = reader.ReadUInt32();
                    }
                    for (int i = 0; i < intIRSourceKey.Length; i++)
                    {
                        intIRSourceKey[i] = reader.ReadUInt32();
                    }
                    for (int i = 0; i < intConcentrations.Length; i++)
                    {
                        intConcentrations[i] = reader.ReadUInt32();
                    }
                    for (int i = 0; i < intTableDetect.Length; i++)
                    {
                        intTableDetect[i] = reader.ReadUInt32();
                    }
                    for (int i = 0; i < intTableReference.Length; i++)
                    {
                        intTableReference[i] = reader.ReadUInt32();
                    }
                    for (int i = 0; i < intTableB01.Length; i++)
                    {
                        intTableB01[i] = reader.ReadUInt32();
                    }
                    for (int i = 0; i < intTableB1.Length; i++)
                    {
                        intTableB1[i] = reader.ReadUInt32();
                    }
                    reader.Read(byReserved2, 0, byReserved2.Length);
                }
                // This checksum is read from the file as stored. It is not verified here.
                reader.Read(byCheckSum2, 0, byCheckSum2.Length);

                byUserCaliBitmap.Deserialize(stream);
                // The user bitmap drives which user calibration properties are visible. See
                // UserCaliBitmapChanged, called at the end of the read.
                userCalBitmap.Bitmap = byUserCaliBitmap.BigUint2Byte[0];
                // The section holds six zero values, then, for each of five spans, one span value
                // followed by six values: 4 + 24 + 5 * 28 = 168 bytes after the bitmap.
                for (int i = 0; i < intUserCaliDataZero.Length; i++)
                {
                    intUserCaliDataZero[i] = reader.ReadInt32();
                }

                // Span values are read whether or not the bitmap marks them available. The bitmap
                // only decides grid visibility.
                intUserCaliSpan1 = reader.ReadInt32();
                for (int i = 0; i < intUserCaliDataSpan1.Length; i++)
                {
                    intUserCaliDataSpan1[i] = reader.ReadInt32();
                }
                intUserCaliSpan2 = reader.ReadInt32();
                for (int i = 0; i < intUserCaliDataSpan2.Length; i++)
                {
                    intUserCaliDataSpan2[i] = reader.ReadInt32();
                }
                intUserCaliSpan3 = reader.ReadInt32();
                for (int i = 0; i < intUserCaliDataSpan3.Length; i++)
                {
                    intUserCaliDataSpan3[i] = reader.ReadInt32();
                }
                intUserCaliSpan4 = reader.ReadInt32();
                for (int i = 0; i < intUserCaliDataSpan4.Length; i++)
                {
                    intUserCaliDataSpan4[i] = reader.ReadInt32();
                }
                intUserCaliSpan5 = reader.ReadInt32();
                for (int i = 0; i < intUserCaliDataSpan5.Length; i++)
                {
                    intUserCaliDataSpan5[i] = reader.ReadInt32();
                }
                // Reserved bytes are kept as read so a write reproduces them exactly.
                reader.Read(byReserved3, 0, byReserved3.Length);
                reader.Read(byCheckSum3, 0, byCheckSum3.Length);

                byManufactoryCaliBitmap.Deserialize(stream);
                // Kept in step the same way as the user bitmap. Visibility for the manufactory
                // properties waits for ManufactoryCaliBitmapChanged at the end of the read.
                factoryCalBitmap.Bitmap = byManufactoryCaliBitmap.BigUint2Byte[0];
                for (int i = 0; i < intManufactoryCaliDataZero.Length; i++)
                {
                    intManufactoryCaliDataZero[i] = reader.ReadInt32();
                }

                // The same order as the user section: each span value, then its six data values.
                intManufactoryCaliSpan1 = reader.ReadInt32();
                for (int i = 0; i < intManufactoryCaliDataSpan1.Length; i++)
                {
                    intManufactoryCaliDataSpan1[i] = reader.ReadInt32();
                }
                intManufactoryCaliSpan2 = reader.ReadInt32();
                for (int i = 0; i < intManufactoryCaliDataSpan2.Length; i++)
                {
                    intManufactoryCaliDataSpan2[i] = reader.ReadInt32();
                }
                intManufactoryCaliSpan3 = reader.ReadInt32();
                for (int i = 0; i < intManufactoryCaliDataSpan3.Length; i++)
                {
                    intManufactoryCaliDataSpan3[i] = reader.ReadInt32();
                }
                intManufactoryCaliSpan4 = reader.ReadInt32();
                for (int i = 0; i < intManufactoryCaliDataSpan4.Length; i++)
                {
                    intManufactoryCaliDataSpan4[i] = reader.ReadInt32();
                }
                intManufactoryCaliSpan5 = reader.ReadInt32();
                for (int i = 0; i < intManufactoryCaliDataSpan5.Length; i++)
                {
                    intManufactoryCaliDataSpan5[i] = reader.ReadInt32();
                }
                reader.Read(byReserved4, 0, byReserved4.Length);
                reader.Read(byCheckSum4, 0, byCheckSum4.Length);
                // Array elements start out null. The first read creates each GasCompensation, and
                // NewLarkGas relies on this before it touches them.
                for (int i = 0; i < gasCompensation.Length; i++)
                {
                    // Existing objects are reused on later reads, so a GasCompensation already
                    // returned by a property getter stays the same instance after a reload.
                    if (gasCompensation[i] == null)
                    {
                        gasCompensation[i] = new GasCompensation();
                    }
                    // Each block reads as many bytes as its own Deserialize takes. The four blocks
                    // follow directly after the manufactory checksum.
                    gasCompensation[i].Deserialize(stream);
                }

                // The split tables are rebuilt from the raw arrays just read, and the combined
                // view is rebuilt from them.
                RefreshTable();
                tableLookup.NeedRefresh = false;
                // Once a file has been loaded, the serial number can no longer be edited in the
                // grid.
                CommonSetting.SetPropertyReadOnly(this, "SensorSN", true);

                // Visibility can only be applied after both bitmaps have been read from the
                // stream.
                ManufactoryCaliBitmapChanged();
                UserCaliBitmapChanged();
            }
            else if (access == FileAccess.Write)
            {
                // Edits live in the Table4Gas int cells. They are copied back bit for bit into the
                // uint arrays before writing, so -1 becomes 0xFFFFFFFF.
                for (int i = 0; i < intChamberTemp.Length; i++)
                {
                    // The byte copy reinterprets the bits without range checks. For example, int 5
                    // stays 5 and int -2 becomes 4294967294, so every int typed in the grid
                    // survives the round trip.
                    intChamberTemp[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableChamberTemp.iTableData[i]), 0);
                }
                for (int i = 0; i < intDetectorTemp.Length; i++)
                {
                    intDetectorTemp[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableDetectorTemp.iTableData[i]), 0);
                }
                for (int i = 0; i < intIRSourceKey.Length; i++)
                {
                    intIRSourceKey[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableIRSourceKey.iTableData[i]), 0);
                }
                for (int i = 0; i < intConcentrations.Length; i++)
                {
                    intConcentrations[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableConcentrations.iTableData[i]), 0);
                }
                // Detect copies 160 cells in row-major order, which matches the p = j + i*8
                // indexing used by the grid conversions.
                for (int i = 0; i < intTableDetect.Length; i++)
                {
                    intTableDetect[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableTableDetect.iTableData[i]), 0);
                }

                for (int i = 0; i < intTableReference.Length; i++)
                {
                    intTableReference[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableTableReference.iTableData[i]), 0);
                }
                for (int i = 0; i < intTableB01.Length; i++)
                {
                    intTableB01[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableTableB01.iTableData[i]), 0);
                }
                for (int i = 0; i < intTableB1.Length; i++)
                {
                    intTableB1[i] = BitConverter.ToUInt32(BitConverter.GetBytes(tableTableB1.iTableData[i]), 0);
                }

                // Bitmap objects edited in the grid are copied into their 32-bit fields before the
                // checksum pass, so the checksums cover the current values.
                byEncryptionFlag.BigUint2Byte[0] = encryptionBitmap.Bitmap;
                byUserCaliBitmap.BigUint2Byte[0] = userCalBitmap.Bitmap;
                byManufactoryCaliBitmap.BigUint2Byte[0] = factoryCalBitmap.Bitmap;
                // Checksums are recomputed only when writing to a file. CalculateChksum itself
                // serializes into a MemoryStream, so it does not recurse back here.
                if (stream is FileStream)
                {
                    // CalculateChksum serializes this object into a MemoryStream, so the table and
                    // bitmap copies above run a second time there and give the same result.
                    CalculateChksum();
                }

                // The writer is not disposed, for the same reason as the reader: disposing it
                // would close the caller's stream.
                BinaryWriter writer = new BinaryWriter(stream);
                // Written in exactly the read order. A field added to one direction must be added
                // to the other at the same position, and the checksum ranges in CalculateChksum
                // depend on these sizes.
                writer.Write(byMapVersion);
                bySensorID.Serialize(stream);
                writer.Write(bySerialNumber);
                byGasIndex.Serialize(stream);
                bySensorSubID.Serialize(stream);
                writer.Write(byGasName);
                byRange1.Serialize(stream);
                byRange2.Serialize(stream);
                byAlarmLimit1.Serialize(stream);
                byAlarmLimit2.Serialize(stream);
                byAlarmSTEL.Serialize(stream);
                byAlarmTWA.Serialize(stream);
                bySignalPolarity.Serialize(stream);
                byDriftAlarm.Serialize(stream);
                byDivideFactor.Serialize(stream);
                byResolution.Serialize(stream);
                byDecimalPoint.Serialize(stream);
                byCalibrationType.Serialize(stream);
                byMinimumCalibrationValue.Serialize(stream);
                byWarmupTime.Serialize(stream);
                byTempCompensationTypeZero.Serialize(stream);
                for (int i = 0; i < fTempCompensationCoefficientsZero.Length; i++)
                {
                    writer.Write(fTempCompensationCoefficientsZero[i]);
                }
                byTempCompensationTypeSensitivity.Serialize(stream);
                for (int i = 0; i < fTempCompensationCoefficientsSensitivity.Length; i++)
                {
                    writer.Write(fTempCompensationCoefficientsSensitivity[i]);
                }
                byHumidityCompensationType.Serialize(stream);
                for (int i = 0; i < fHumidityCompensationCoefficients.Length; i++)
                {
                    writer.Write(fHumidityCompensationCoefficients[i]);
                }
                // Reserved bytes go back exactly as they were read, or as NewLarkGas filled them.
                writer.Write(byReserved1);
                // For a FileStream this is the value CalculateChksum has just stored. Other
                // targets get whatever the field last held.
                writer.Write(byCheckSum1);

                // The flag and the key stay in plain form in front of the table block, so a reader
                // can decide how to parse the rest before decrypting.
                byEncryptionFlag.Serialize(stream);
                writer.Write(byEncryptionKey);
                // Encryption is applied only for FileStream targets. A MemoryStream, such as the
                // one used by CalculateChksum, always gets the plain tables, so the offsets there
                // stay fixed.
                if (stream is FileStream && encryptionBitmap.Bit00 == 0)
                {
                    // The plain block is built in memory first so the whole 2520 bytes can be
                    // encrypted in one call.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter writer2 = new BinaryWriter(ms);
                    byTableRowNumber.Serialize(ms);
                    byTableColumnNumber.Serialize(ms);
                    for (int i = 0; i < intChamberTemp.Length; i++)
                    {
                        writer2.Write(intChamberTemp[i]);
                    }
                    for (int i = 0; i < intDetectorTemp.Length; i++)
                    {
                        writer2.Write(intDetectorTemp[i]);
                    }
                    for (int i = 0; i < intIRSourceKey.Length; i++)
                    {
                        writer2.Write(intIRSourceKey[i]);
                    }
                    for (int i = 0; i < intConcentrations.Length; i++)
                    {
                        writer2.Write(intConcentrations[i]);
                    }
                    for (int i = 0; i < intTableDetect.Length; i++)
                    {
                        writer2.Write(intTableDetect[i]);
                    }
                    for (int i = 0; i < intTableReference.Length; i++)
                    {
                        writer2.Write(intTableReference[i]);
                    }
                    for (int i = 0; i < intTableB01.Length; i++)
                    {
                        writer2.Write(intTableB01[i]);
                    }
                    for (int i = 0; i < intTableB1.Length; i++)
                    {
                        writer2.Write(intTableB1[i]);
                    }
                    writer2.Write(byReserved2);
                    // Rewinds to the start so the plain block just written can be copied out.
                    ms.Seek(0, SeekOrigin.Begin);
                    // The plain block is exactly 2520 bytes (see the read path), so the whole
                    // buffer is taken.
                    byte[] bytes = new byte[2520];
                    ms.Read(bytes, 0, bytes.Length);

                    byte[] key = new byte[16];
                    if (encryptionBitmap.Bit01 == 0)
                    {
                        for (int b = 0; b < key.Length; b++)
                        {
                            key[b] = byEncryptionKey[b];
                        }
                    }
                    else
                    {
                        for (int b = 0; b < key.Length; b++)
                        {
                            key[b] = bySerialNumber[b];
                        }
                    }
                    // Uses the same key rule as the read path. The flag and the key bytes written
                    // above in plain form let a reader repeat the choice.
                    byte[] buff = XXTEA.Encrypt(bytes, key);
                    // The ciphertext goes through the outer writer at the current position, taking
                    // the place of the plain block.
                    writer.Write(buff, 0, buff.Length);
                    // For encrypted output, checksum 2 is replaced by a byte sum over the flag,
                    // the 32 key bytes and the ciphertext as written. It is not the plain-data sum
                    // from CalculateChksum. It must be computed before byCheckSum2 is written
                    // below.
                    uint chkSum = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        // All four bytes of the flag are summed, not only the bitmap byte.
                        chkSum += byEncryptionFlag.BigUint2Byte[i];
                    }
                    for (int i = 0; i < byEncryptionKey.Length; i++)
                    {
                        chkSum += byEncryptionKey[i];
                    }
                    // Example: if the four flag bytes add up to 255 and the key bytes to 3000, the
                    // sum is 3255 before the ciphertext bytes are added one by one.
                    for (int i = 0; i < buff.Length; i++)
                    {
                        chkSum += buff[i];
                    }
                    // The sum is stored in machine byte order, as with the other checksums. The
                    // uint sum wraps on overflow.
                    byCheckSum2 = BitConverter.GetBytes(chkSum);
                }
                else
                {
                    // The same layout as the plain read branch. MemoryStream and Stream.Null
                    // targets always take this branch, whatever the flag says.
                    byTableRowNumber.Serialize(stream);
                    byTableColumnNumber.Serialize(stream);
                    for (int i = 0; i < intChamberTemp.Length; i++)
                    {
                        writer.Write(intChamberTemp[i]);
                    }
                    for (int i = 0; i < intDetectorTemp.Length; i++)
                    {
                        writer.Write(intDetectorTemp[i]);
                    }
                    for (int i = 0; i < intIRSourceKey.Length; i++)
                    {
                        writer.Write(intIRSourceKey[i]);
                    }
                    for (int i = 0; i < intConcentrations.Length; i++)
                    {
                        writer.Write(intConcentrations[i]);
                    }
                    for (int i = 0; i < intTableDetect.Length; i++)
                    {
                        writer.Write(intTableDetect[i]);
                    }
                    for (int i = 0; i < intTableReference.Length; i++)
                    {
                        writer.Write(intTableReference[i]);
                    }
                    for (int i = 0; i < intTableB01.Length; i++)
                    {
                        writer.Write(intTableB01[i]);
                    }
                    for (int i = 0; i < intTableB1.Length; i++)
                    {
                        writer.Write(intTableB1[i]);
                    }
                    writer.Write(byReserved2);
                }
                // Written after the table block in both branches, so for encrypted output the new
                // sum computed above is the value stored.
                writer.Write(byCheckSum2);

                // Byte 0 was copied from userCalBitmap at the start of the write, so bitmap edits
                // made in the grid reach the output here.
                byUserCaliBitmap.Serialize(stream);
                for (int i = 0; i < intUserCaliDataZero.Length; i++)
                {
                    writer.Write(intUserCaliDataZero[i]);
                }

                writer.Write(intUserCaliSpan1);
                for (int i = 0; i < intUserCaliDataSpan1.Length; i++)
                {
                    writer.Write(intUserCaliDataSpan1[i]);
                }
                writer.Write(intUserCaliSpan2);
                for (int i = 0; i < intUserCaliDataSpan2.Length; i++)
                {
                    writer.Write(intUserCaliDataSpan2[i]);
                }
                writer.Write(intUserCaliSpan3);
                for (int i = 0; i < intUserCaliDataSpan3.Length; i++)
                {
                    writer.Write(intUserCaliDataSpan3[i]);
                }
                writer.Write(intUserCaliSpan4);
                for (int i = 0; i < intUserCaliDataSpan4.Length; i++)
                {
                    writer.Write(intUserCaliDataSpan4[i]);
                }
                writer.Write(intUserCaliSpan5);
                for (int i = 0; i < intUserCaliDataSpan5.Length; i++)
                {
                    writer.Write(intUserCaliDataSpan5[i]);
                }
                writer.Write(byReserved3);
                writer.Write(byCheckSum3);

                byManufactoryCaliBitmap.Serialize(stream);
                for (int i = 0; i < intManufactoryCaliDataZero.Length; i++)
                {
                    writer.Write(intManufactoryCaliDataZero[i]);
                }

                writer.Write(intManufactoryCaliSpan1);
                for (int i = 0; i < intManufactoryCaliDataSpan1.Length; i++)
                {
                    writer.Write(intManufactoryCaliDataSpan1[i]);
                }
                writer.Write(intManufactoryCaliSpan2);
                for (int i = 0; i < intManufactoryCaliDataSpan2.Length; i++)
                {
                    writer.Write(intManufactoryCaliDataSpan2[i]);
                }
                writer.Write(intManufactoryCaliSpan3);
                for (int i = 0; i < intManufactoryCaliDataSpan3.Length; i++)
                {
                    writer.Write(intManufactoryCaliDataSpan3[i]);
                }
                writer.Write(intManufactoryCaliSpan4);
                for (int i = 0; i < intManufactoryCaliDataSpan4.Length; i++)
                {
                    writer.Write(intManufactoryCaliDataSpan4[i]);
                }
                writer.Write(intManufactoryCaliSpan5);
                for (int i = 0; i < intManufactoryCaliDataSpan5.Length; i++)
                {
                    writer.Write(intManufactoryCaliDataSpan5[i]);
                }
                writer.Write(byReserved4);
                writer.Write(byCheckSum4);
                // Calls into every element, so all four must exist. The first read creates them,
                // whether from a file or from NewLarkGas.
                for (int i = 0; i < gasCompensation.Length; i++)
                {
                    gasCompensation[i].Serialize(stream);
                }
            }
        }

        /// <summary>
        /// Passing true leaves every field at its initializer value and gasCompensation elements
        /// null. The caller must then call Serialize with FileAccess.Read before using the object.
        /// </summary>
        public LarkGas(bool bReadFromFile)
        {
            if (bReadFromFile == true)
            {
                return;
            }
            else
            {
                // NewLarkGas runs a full read internally, so a default object ends up in the same
                // state as a loaded one, with views built and visibility applied.
                NewLarkGas();
            }
        }

        /// <summary>
        /// Builds the combined 9-column by 64-row grid (576 cells) from the split tables. Cells
        /// that hold no data are -1. Row 0 is a blank cell plus 8 chamber temps. Rows 1 and 2 hold
        /// detector and IR source temps. Rows 3 to 22 each hold a concentration plus 8 detect
        /// counts. Rows 23 to 42 hold a concentration plus 8 reference counts. Row 43 is a blank
        /// cell plus 8 B01 values. Rows 44 to 63 hold a concentration plus 8 B1 values.
        /// </summary>
        void ConvertToAllTable()
        {
            // Empty count strings mean the fields are not set up yet, and the combined table is
            // left untouched.
            if (this.TableColumnNumber == "" || this.TableRowNumber == "")
            {
                return;
            }
            // The grid always uses the full 8 by 20 size, whatever the stored row and column
            // counts say, so cell positions never move.
            uint intCol = MaxColumn;
            uint intRow = MaxRow;
            // (20*3+4)*(8+1) = 64*9 = 576 items.
            tableLookup.ItemNums = (ushort)((intRow * 3 + 4) * (intCol + 1));
            // The combined grid is named after the gas number like the split views, and its
            // BeginCell label is AllTable.
            tableLookup.TableName = "Gas" + GasNumber;
            tableLookup.BeginCell = "AllTable";
            tableLookup.TableRow = (intRow * 3 + 4).ToString();
            tableLookup.TableColumn = (intCol + 1).ToString();
            // Every cell is reset first. The corner (index 0) and the first-column cells of rows
            // 1, 2 and 43 (indexes 9, 18 and 387) are never written below, so they stay -1.
            for (int i = 0; i < tableLookup.iTableData.Length; i++)
            {
                tableLookup.iTableData[i] = -1;
            }
            // Index 0 is the blank corner cell. Each index++ without a copy skips the first column
            // of a row. For example, after the 8 chamber temps the index is 9, and the skip moves
            // it to 10 (row 1, column 1).
            int index = 1;
            // Row 0 takes the chamber temps at indexes 1 to 8.
            for (int i = 0; i < intCol; i++)
            {
                tableLookup.iTableData[index] = tableChamberTemp.iTableData[i];
                index++;
            }
            index++;
            // Row 1 takes the detector temps at indexes 10 to 17.
            for (int i = 0; i < intCol; i++)
            {
                tableLookup.iTableData[index] = tableDetectorTemp.iTableData[i];
                index++;
            }
            index++;
            // Row 2 takes the IR source temps at indexes 19 to 26.
            for (int i = 0; i < intCol; i++)
            {
                tableLookup.iTableData[index] = tableIRSourceKey.iTableData[i];
                index++;
            }
            // Here the index is 27, which is row 3, column 0, so the concentration lands in the
            // first column.
            for (int i = 0; i < intRow; i++)
            {
                tableLookup.iTableData[index] = tableConcentrations.iTableData[i];
                index++;
                // Example: for i = 2 and j = 3 the source is p = 3 + 2*8 = 19, and the target is
                // 27 + 2*9 + 1 + 3 = 49, which is row 5, column 4.
                for (int j = 0; j < intCol; j++)
                {
                    int p = j + i * (int)intCol;
                    tableLookup.iTableData[index] = tableTableDetect.iTableData[p];
                    index++;
                }
            }
            // Reference rows run from 27 + 20*9 = 207 to 386. Each repeats the same concentration
            // in column 0.
            for (int i = 0; i < intRow; i++)
            {
                tableLookup.iTableData[index] = tableConcentrations.iTableData[i];
                index++;
                for (int j = 0; j < intCol; j++)
                {
                    int p = j + i * (int)intCol;
                    tableLookup.iTableData[index] = tableTableReference.iTableData[p];
                    index++;
                }
            }
            // After the reference block the index is 387 (row 43, column 0). That cell stays
            // blank, and B01 starts at 388.
            index++;
            for (int i = 0; i < intCol; i++)
            {
                tableLookup.iTableData[index] = tableTableB01.iTableData[i];
                index++;
            }
            // B1 rows start at 396 (row 44) and end at 575, so the grid is filled exactly to the
            // 576 items set above.
            for (int i = 0; i < intRow; i++)
            {
                tableLookup.iTableData[index] = tableConcentrations.iTableData[i];
                index++;
                for (int j = 0; j < intCol; j++)
                {
                    int p = j + i * (int)intCol;
                    tableLookup.iTableData[index] = tableTableB1.iTableData[p];
                    index++;
                }
            }
        }

        /// <summary>
        /// The inverse of ConvertToAllTable, using the same cell positions. The concentration
        /// column appears three times in the grid, and the copy from the B1 block (rows 44 to 63)
        /// is the one that remains.
        /// </summary>
        void ConvertFromAllTable()
        {
            // Uses the fixed 8 by 20 sizes and ignores the stored counts. Only the split views
            // change here. The raw arrays take the values at the next write, and the other
            // concentration copies in the grid keep their old values until the grid is rebuilt.
            uint intCol = MaxColumn;
            uint intRow = MaxRow;
            // The walk must skip exactly the same blank cells as ConvertToAllTable, or every later
            // value shifts by one.
            int index = 1;
            for (int i = 0; i < intCol; i++)
            {
                tableChamberTemp.iTableData[i] = tableLookup.iTableData[index];
                index++;
            }
            index++;
            for (int i = 0; i < intCol; i++)
            {
                tableDetectorTemp.iTableData[i] = tableLookup.iTableData[index];
                index++;
            }
            index++;
            for (int i = 0; i < intCol; i++)
            {
                tableIRSourceKey.iTableData[i] = tableLookup.iTableData[index];
                index++;
            }
            // The concentrations are written three times in this method. Example: a value typed at
            // index 27 is replaced first by index 216 and then by index 396.
            for (int i = 0; i < intRow; i++)
            {
                tableConcentrations.iTableData[i] = tableLookup.iTableData[index];
                index++;
                for (int j = 0; j < intCol; j++)
                {
                    int p = j + i * (int)intCol;
                    tableTableDetect.iTableData[p] = tableLookup.iTableData[index];
                    index++;
                }
            }
            for (int i = 0; i < intRow; i++)
            {
                tableConcentrations.iTableData[i] = tableLookup.iTableData[index];
                index++;
                for (int j = 0; j < intCol; j++)
                {
                    int p = j + i * (int)intCol;
                    tableTableReference.iTableData[p] = tableLookup.iTableData[index];
                    index++;
                }
            }
            // Skips index 387, the blank first cell of row 43, just as ConvertToAllTable does.
            index++;
            for (int i = 0; i < intCol; i++)
            {
                tableTableB01.iTableData[i] = tableLookup.iTableData[index];
                index++;
            }
            for (int i = 0; i < intRow; i++)
            {
                tableConcentrations.iTableData[i] = tableLookup.iTableData[index];
                index++;
                for (int j = 0; j < intCol; j++)
                {
                    int p = j + i * (int)intCol;
                    tableTableB1.iTableData[p] = tableLookup.iTableData[index];
                    index++;
                }
            }
        }

        /// <summary>
        /// Copies the raw uint arrays into the Table4Gas views, which hold signed ints with the
        /// same bits, sets their display names and shapes, and then rebuilds the combined view.
        /// Called after a read and whenever the gas number or a table count changes.
        /// </summary>
        void RefreshTable()
        {
            // Every split view is reset from the raw arrays, so grid edits not yet copied back by
            // a write are replaced. The row and column setters run a write first for this reason.
            tableChamberTemp.TableName = "Gas" + GasNumber;
            tableChamberTemp.BeginCell = "ChamberTemp";
            tableChamberTemp.TableColumn = MaxColumn.ToString();
            // The temperature rows are one-row views, 8 wide.
            tableChamberTemp.TableRow = 1.ToString();
            tableChamberTemp.ItemNums = (ushort)intChamberTemp.Length;
            for (int i = 0; i < intChamberTemp.Length; i++)
            {
                tableChamberTemp.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intChamberTemp[i]), 0);
            }

            tableDetectorTemp.TableName = "Gas" + GasNumber;
            tableDetectorTemp.BeginCell = "DetectorTemp";
            tableDetectorTemp.TableColumn = MaxColumn.ToString();
            tableDetectorTemp.TableRow = 1.ToString();
            tableDetectorTemp.ItemNums = (ushort)intDetectorTemp.Length;
            for (int i = 0; i < intDetectorTemp.Length; i++)
            {
                tableDetectorTemp.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intDetectorTemp[i]), 0);
            }

            tableIRSourceKey.TableName = "Gas" + GasNumber;
            tableIRSourceKey.BeginCell = "IRTemp";
            tableIRSourceKey.TableColumn = MaxColumn.ToString();
            tableIRSourceKey.TableRow = 1.ToString();
            tableIRSourceKey.ItemNums = (ushort)intIRSourceKey.Length;
            for (int i = 0; i < intIRSourceKey.Length; i++)
            {
                tableIRSourceKey.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intIRSourceKey[i]), 0);
            }

            tableConcentrations.TableName = "Gas" + GasNumber;
            tableConcentrations.BeginCell = "Concentrations";
            tableConcentrations.TableColumn = 1.ToString();
            // Only the concentration table takes its displayed row count from the stored row
            // number. The 2D tables always show MaxRow rows.
            tableConcentrations.TableRow = TableRowNumber;
            // ItemNums stays 20 even when the displayed row count from TableRowNumber is smaller,
            // so all 20 values are always copied.
            tableConcentrations.ItemNums = (ushort)intConcentrations.Length;
            for (int i = 0; i < intConcentrations.Length; i++)
            {
                tableConcentrations.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intConcentrations[i]), 0);
            }

            tableTableDetect.TableName = "Gas" + GasNumber;
            tableTableDetect.BeginCell = "Detect";
            tableTableDetect.TableColumn = MaxColumn.ToString();
            tableTableDetect.TableRow = MaxRow.ToString();
            tableTableDetect.ItemNums = (ushort)intTableDetect.Length;
            for (int i = 0; i < intTableDetect.Length; i++)
            {
                tableTableDetect.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intTableDetect[i]), 0);
            }

            tableTableReference.TableName = "Gas" + GasNumber;
            tableTableReference.BeginCell = "Reference";
            tableTableReference.TableColumn = MaxColumn.ToString();
            tableTableReference.TableRow = MaxRow.ToString();
            tableTableReference.ItemNums = (ushort)intTableReference.Length;
            for (int i = 0; i < intTableReference.Length; i++)
            {
                tableTableReference.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intTableReference[i]), 0);
            }

            tableTableB01.TableName = "Gas" + GasNumber;
            tableTableB01.BeginCell = "B01";
            tableTableB01.TableColumn = MaxColumn.ToString();
            tableTableB01.TableRow = 1.ToString();
            tableTableB01.ItemNums = (ushort)intTableB01.Length;
            for (int i = 0; i < intTableB01.Length; i++)
            {
                tableTableB01.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intTableB01[i]), 0);
            }

            tableTableB1.TableName = "Gas" + GasNumber;
            tableTableB1.BeginCell = "B1";
            tableTableB1.TableColumn = MaxColumn.ToString();
            tableTableB1.TableRow = MaxRow.ToString();
            tableTableB1.ItemNums = (ushort)intTableB1.Length;
            for (int i = 0; i < intTableB1.Length; i++)
            {
                tableTableB1.iTableData[i] = BitConverter.ToInt32(BitConverter.GetBytes(intTableB1[i]), 0);
            }
            // The combined grid is rebuilt last, from the views just filled, so both views show
            // the same values.
            ConvertToAllTable();
        }

        /// <summary>
        /// Creates default contents by reading 10239 bytes of 0xFF, so every field starts at its
        /// erased value and every GasCompensation is created. Only then are the defaults below
        /// overwritten. The 0xFF encryption flag makes the read take the plain branch.
        /// </summary>
        void NewLarkGas()
        {
            // Every fill byte is 0xFF, so BigEndianInt fields come out as 0xFFFFFFFF, uint cells
            // as 4294967295 (shown as -1), and floats as the all-ones pattern, which is a NaN.
            MemoryStream ms = new MemoryStream();
            for (int i = 1; i < ConstSetting.SensorMapSize * 10; i++)
            {
                ms.WriteByte(0xFF);
            }
            ms.Seek(0, SeekOrigin.Begin);
            // Because this is the normal read, its side effects also apply here: SensorSN is
            // marked read-only, and visibility is set from the erased 0xFF bitmaps.
            Serialize(ms, FileAccess.Read);
            // A map version of "   A" reads back as "A" because MapVersion trims spaces.
            byMapVersion[0] = (byte)' ';
            byMapVersion[1] = (byte)' ';
            byMapVersion[2] = (byte)' ';
            byMapVersion[3] = (byte)'A';
            // All-zero key bytes, set after the read so they replace the 0xFF fill.
            for (int i = 0; i < byEncryptionKey.Length; i++)
            {
                byEncryptionKey[i] = 0;
            }

            // The counts are set directly on the fields. This bypasses the clamping setters and
            // the extra write and refresh that those setters perform.
            byTableRowNumber.BigUint = MaxRow;
            byTableColumnNumber.BigUint = MaxColumn;
            byDivideFactor.BigUint = 0;
            bySignalPolarity.BigUint = (uint)EnumPolarity.Negetive;
            // With a stored 2, CalibrationType shows GasCalcType[1]. With type 1 stored, each
            // compensation type getter looks up key "1".
            byCalibrationType.BigUint = 2;
            byTempCompensationTypeZero.BigUint = 1;
            byTempCompensationTypeSensitivity.BigUint = 1;
            byHumidityCompensationType.BigUint = 1;
            for (int i=0;i<gasCompensation.Length;i++)
            {
                // The gasCompensation elements exist only because the read above created them.
                gasCompensation[i].GasTableRow = 10.ToString();
                gasCompensation[i].GasTableColumn = 5.ToString();
            }
            // Runs again so the table names and the concentration row count use the values just
            // set. The cells themselves still hold -1 from the 0xFF fill.
            RefreshTable();
        }

        /// <summary>
        /// Writes one line per property as "prefix -- DisplayName : value", skipping nulls. Nested
        /// IBitMapWriter values write themselves.
        /// </summary>
        void DumpObjects(StreamWriter writer, Object obj, string strPreset)
        {
            // Properties come from TypeDescriptor, so each line is labelled with its DisplayName
            // text, not the member name.
            IEnumerator enumerator = TypeDescriptor.GetProperties(obj).GetEnumerator();
            while (enumerator.MoveNext())
            {
                PropertyDescriptor prop = (PropertyDescriptor)enumerator.Current;
                string name = prop.DisplayName;
                object value = prop.GetValue(obj);
                // A nested writer gets the StreamWriter but not the prefix, so its output is not
                // led by strPreset.
                if (value is IBitMapWriter)
                {
                    ((IBitMapWriter)value).WriteToStream(writer);
                }
                else if (value != null)
                {
                    // Example: prefix " ", display name "Gas Range 1" and value "500" give "  --
                    // Gas Range 1 : 500".
                    writer.WriteLine(strPreset + " -- " + name + " : " + value.ToString());
                }
            }
        }

        public void WriteToFile(string filename)
        {
            StreamWriter textout = null;
            try
            {
                // File.CreateText creates the file, or truncates and overwrites it if it already
                // exists.
                textout = File.CreateText(filename);
                DumpObjects(textout, this, " ");
            }
            finally
            {
                if (textout != null)
                {
                    // Closing in finally releases the file even when a property getter throws in
                    // the middle of the dump.
                    textout.Close();
                }
            }
        }

        #region Basic Info
        [Category(" Basic Info")]
        [DisplayName("Map Version")]
        [Description("A, B, C, D ")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string MapVersion
        {
            get
            {
                // Bytes of 0xFF (erased) are treated as NUL and trimmed together with spaces, so
                // an all-0xFF version shows as an empty string.
                char[] charBuff = new char[byMapVersion.Length];
                for (int i = 0; i < byMapVersion.Length; i++)
                {
                    if (byMapVersion[i] == 0xFF)
                    {
                        charBuff[i] = (char)0;
                    }
                    else
                    {
                        charBuff[i] = (char)byMapVersion[i];
                    }
                }
                // Example: the bytes for ' ', ' ', ' ', 'A' give "   A", which is trimmed to "A".
                // Four 0xFF bytes become four NULs and trim to "".
                return new string(charBuff, 0, byMapVersion.Length).Trim(new char[] { (char)0, ' ' });
            }
        }

        [Category(" Basic Info")]
        [TypeConverter(typeof(SensorIDConverter))]
        [Description("Sensor Classification. Defined in document S00-0000-002")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Sensor Type")]
        public string SensorType
        {
            get
            {
                // Unknown IDs, including 0xFFFFFFFF, show as an empty string. An empty string
                // written back stores 0xFFFFFFFF.
                foreach (KeyValuePair<byte, string> item in TypeHelper.SensorTypeDict)
                {
                    // The byte key is compared with the 32-bit value, so a stored value above 255
                    // never matches and shows as empty.
                    if (item.Key == bySensorID.BigUint)
                    {
                        return item.Value;
                    }
                }
                return "";
            }
            set
            {
                if (value == "")
                {
                    bySensorID.BigUint = 0xFFFFFFFF;
                    return;
                }
                // An unmatched name leaves the previous ID unchanged.
                foreach (KeyValuePair<byte, string> item in TypeHelper.SensorTypeDict)
                {
                    if (item.Value == value)
                    {
                        // There is no break, so if two entries share the same name, the last one
                        // wins.
                        bySensorID.BigUint = item.Key;
                    }
                }
            }
        }
        SerialNumber sensorSN = null;
        [Browsable(true)]
        [ReadOnly(false)]
        [Category(" Basic Info")]
        [DisplayName("Sensor Serial Number")]
        [Description("1st No. is hardware version. \n2nd and 3rd No. are firmware version. \n4th-7th No. are product model series number. \n8th-12th No. are running water No. \n13th to 16th No. are YYMM.")]
        public string SensorSN
        {
            get
            {
                // Created on demand, so the getter has an object to format even when the object
                // was built with bReadFromFile and not yet read.
                if (sensorSN == null)
                {
                    sensorSN = new SerialNumber();
                }
                return sensorSN.ToString();
            }
            set
            {
                // The serial number field is replaced with the bytes from the parsed object. Its
                // first 16 bytes can also be the encryption key when Bit01 is set.
                sensorSN = SerialNumber.ConvertFrom(value);
                // The serial bytes sit in plain form in the first section. A later read therefore
                // finds the same key material there when Bit01 is set.
                bySerialNumber = sensorSN.ToBytes();
            }
        }
        [Category(" Basic Info")]
        [Description("Gas number in LARK-2 sensor module:1, 2, 3, 4, etc.")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas Number")]
        public string GasNumber
        {
            get
            {
                return CommonSetting.MyToString(byGasIndex.BigUint);
            }
            set
            {
                byGasIndex.BigUint = CommonSetting.ToUint(value);
                // The gas number is part of every table name, so the tables are refreshed.
                RefreshTable();
            }
        }

        [Category(" Basic Info")]
        [TypeConverter(typeof(SensorSubIDConverter))]
        [Description("Sensor Classification. Defined in document S00-0000-002")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas Sensor SubID")]
        public string SensorSubType
        {
            get
            {
                foreach (KeyValuePair<int, string[]> item in TypeHelper.SensorSubIdDict)
                {
                    // SensorSubIdDict keys are ints compared with the stored uint, and the first
                    // string of each entry is the display name.
                    if (item.Key == bySensorSubID.BigUint)
                    {
                        return item.Value[0];
                    }
                }
                return "";
            }
            set
            {
                if (value == "")
                {
                    bySensorSubID.BigUint = 0xFFFFFFFF;
                    return;
                }
                foreach (KeyValuePair<int, string[]> item in TypeHelper.SensorSubIdDict)
                {
                    if (item.Value[0] == value)
                    {
                        // Matching a name also rewrites byGasName, so choosing a sub type sets
                        // both fields in one step.
                        bySensorSubID.BigUint = (uint)item.Key;
                        // The gas name is left-padded with spaces to 12 bytes. For example, "CO2"
                        // is stored as nine spaces followed by "CO2".
                        string strBuffer = value;
                        while (strBuffer.Length < byGasName.Length)
                        {
                            strBuffer = " " + strBuffer;
                        }
                        // Encoding.ASCII turns any non-ASCII character into a question mark, one
                        // byte per character.
                        byGasName = Encoding.ASCII.GetBytes(strBuffer);
                    }
                }
            }
        }
        [Category(" Basic Info")]
        [Description("Gas low concentration, high precision range. Range 1 is lower than Range 2.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Range 1")]
        public string GasRange1
        {
            get
            {
                return CommonSetting.MyToString(byRange1.BigUint);
            }
            set
            {
                // The text is converted before the check so the comparison with range 2 is
                // numeric, not textual.
                uint nValue = CommonSetting.ToUint(value);

                // Range 1 may not exceed range 2. The check is skipped when either value is empty,
                // and a rejected value leaves the old one in place.
                if (value != "" && this.GasRange2 != "" && nValue > byRange2.BigUint)
                {
                    MessageBox.Show("Range 1 should not be greater than Range 2.");
                    return;
                }
                // Example: with range 2 at 1000, a value of 800 is stored here, while 1500 was
                // rejected above and the old range 1 kept.
                byRange1.BigUint = nValue;
            }
        }
        [Category(" Basic Info")]
        [Description("Gas High concentration, Low Precision Reading Range. Range 2 is higher than Range 1.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Range 2")]
        public string GasRange2
        {
            get
            {
                return CommonSetting.MyToString(byRange2.BigUint);
            }
            set
            {
                uint nValue = CommonSetting.ToUint(value);

                // Range 2 must be at least range 1 and at least the minimum calibration value.
                // Clearing it with an empty string is always accepted.
                if (value != "")
                {
                    if (this.GasRange1 != "" && byRange1.BigUint > nValue)
                    {
                        MessageBox.Show("Range 2 should not be less than Range 1.");
                        return;
                    }

                    // Example: with the minimum calibration value at 200, a range 2 of 150 is
                    // rejected, while 200 is accepted because the test is strictly greater.
                    if (MinimumCalibrationValue != "" && byMinimumCalibrationValue.BigUint > nValue)
                    {
                        MessageBox.Show("Minimum Calibration Value should not be greater than Range 2.");
                        return;
                    }
                }
                byRange2.BigUint = nValue;
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Low Alarm Value")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Alarm Limit 1")]
        public string AlarmLimit1
        {
            get
            {
                return CommonSetting.MyToString(byAlarmLimit1.BigUint);
            }
            set
            {
                // Stored as converted, with no comparison against the ranges or the other alarm
                // limit. The same holds for the STEL, TWA and drift limits below.
                byAlarmLimit1.BigUint = CommonSetting.ToUint(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas High Alarm Value")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Alarm Limit 2")]
        public string AlarmLimit2
        {
            get
            {
                return CommonSetting.MyToString(byAlarmLimit2.BigUint);
            }
            set
            {
                byAlarmLimit2.BigUint = CommonSetting.ToUint(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Alarm Limit of 15 min moving average value")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas STEL Limit")]
        public string AlarmSTEL
        {
            get
            {
                return CommonSetting.MyToString(byAlarmSTEL.BigUint);
            }
            set
            {
                // The STEL value has no ordering check against the alarm limits or the TWA value.
                byAlarmSTEL.BigUint = CommonSetting.ToUint(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Alarm Limit of 8 hour moving average value")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas TWA Limit")]
        public string AlarmTWA
        {
            get
            {
                return CommonSetting.MyToString(byAlarmTWA.BigUint);
            }
            set
            {
                byAlarmTWA.BigUint = CommonSetting.ToUint(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Sensor signal polarity. 0=Positive, 1=Negative")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Signal Polarity")]
        public EnumPolarity SignalPolarity
        {
            get
            {
                // Any nonzero stored value shows as Negetive, including 0xFFFFFFFF.
                if (bySignalPolarity.BigUint != 0)
                {
                    return EnumPolarity.Negetive;
                }
                else
                {
                    return EnumPolarity.Positive;
                }
            }
            set
            {
                // The enum is stored as its number. Because the getter maps only 0 to Positive,
                // any other enum value reads back as Negetive.
                bySignalPolarity.BigUint = (uint)value;
            }
        }
        [Category(" Basic Info")]
        [Description("When |zero drift| excels this value, execute drift alarm instruction.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Drift Limit")]
        public string DriftAlarm
        {
            get
            {
                return CommonSetting.MyToString(byDriftAlarm.BigUint);
            }
            set
            {
                byDriftAlarm.BigUint = CommonSetting.ToUint(value);
            }
        }
        [Category(" Basic Info")]
        [TypeConverter(typeof(DivideFactorConverter))]
        [Description("Used for reading resolution. '1' means delete the last digit; '2' means delete the last 2 digit.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Reading Divide Factor")]
        public string DivideFactor
        {
            get
            {
                return CommonSetting.MyToString(byDivideFactor.BigUint);
            }
            set
            {
                // The converter supplies the choices shown in the grid. The setter itself stores
                // whatever ToUint returns, with no range check.
                byDivideFactor.BigUint = CommonSetting.ToUint(value);
            }
        }

        [Category(" Basic Info")]
        [Description("Reading must be integral multiple of this resolution, ie. 5, 10, 20, 25, 50, 75, 100, etc.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Display Resolution")]
        public string DisplayResolution
        {
            get
            {
                return CommonSetting.MyToString(byResolution.BigUint);
            }
            set
            {
                byResolution.BigUint = CommonSetting.ToUint(value);
            }

        }
        [Category(" Basic Info")]
        [TypeConverter(typeof(DecimalPointConverter))]
        [Description("Decimal point for reading. '2' means to move Decimal Point left 2 digits, eg. 1->0.01, 23->0.23, 74->0.74….")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Decimal Point")]
        public string DecimalPoint
        {
            get
            {
                return CommonSetting.MyToString(byDecimalPoint.BigUint);
            }
            set
            {
                // The decimal point value is stored as converted. Its converter only shapes the
                // choices offered in the grid.
                byDecimalPoint.BigUint = CommonSetting.ToUint(value);
            }

        }
        [Category(" Basic Info")]
        [TypeConverter(typeof(GasCalcTypeConverter))]
        [Description("1 = Single point calibration\n2 = Two point calibration\n3 = Multi-point calibration")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Calibration Type")]
        public string CalibrationType
        {
            get
            {
                // Stored values are 1-based indexes into GasCalcType. Anything out of range, such
                // as 0 or 0xFFFFFFFF, displays as the first entry but is not rewritten.
                if (byCalibrationType.BigUint >= 1 && byCalibrationType.BigUint <= GasCalcTypeConverter.GasCalcType.Length)
                {
                    // Example: a stored 2 returns GasCalcType[1]. A stored 0 fails the lower bound
                    // and returns GasCalcType[0].
                    return GasCalcTypeConverter.GasCalcType[(byCalibrationType.BigUint - 1)];
                }
                return GasCalcTypeConverter.GasCalcType[0];
            }
            set
            {
                // A name that is not in the list stores 0xFFFFFFFF.
                byCalibrationType.BigUint = 0xFFFFFFFF;
                // The loop index i is the 1-based code that gets stored. Because the loop does not
                // stop, the last of any duplicate names wins.
                for (int i = 1; i <= GasCalcTypeConverter.GasCalcType.Length; i++)
                {
                    if (GasCalcTypeConverter.GasCalcType[i - 1].Equals(value))
                    {
                        byCalibrationType.BigUint = (uint)(i);
                    }
                }
            }
        }
        [Category(" Basic Info")]
        [Description("Minimum Calibration Value while Span Calibration.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Minimum Calibration Value")]
        public string MinimumCalibrationValue
        {
            get
            {
                return CommonSetting.MyToString(byMinimumCalibrationValue.BigUint);
            }
            set
            {
                byMinimumCalibrationValue.BigUint = CommonSetting.ToUint(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Unit is 'Sec'")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Warmup Time")]
        public string WarmupTime
        {
            get
            {
                return CommonSetting.MyToString(byWarmupTime.BigUint);
            }
            set
            {
                byWarmupTime.BigUint = CommonSetting.ToUint(value);
            }
        }
        [Category(" Basic Info")]
        [TypeConverter(typeof(TempCompensationTypeZeroConverter))]
        [Description("1 = Linear, ie y=Ax+B\n2 = Curve of the 2nd degree, ie y=Ax^2+Bx+C\n3 = Cubic curve, ie y=Ax^3+Bx^2+Cx+D\n4 = 4 equation curve, ie y=Ax^4+Bx^3+C^x2+Dx+E\n9 = Look up Table")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Zero Temp Compensation Type")]
        public string ZeroTempCompensationType
        {
            get
            {
                string key = byTempCompensationTypeZero.BigUint.ToString();
                // An unknown stored type is replaced in the stored field by the first key in the
                // dictionary. Reading the property therefore changes the data.
                if (!TempCompensationTypeZeroConverter.TempCompensationTypeZero.ContainsKey(key))
                {
                    foreach (string strKey in TempCompensationTypeZeroConverter.TempCompensationTypeZero.Keys)
                    {
                        key = strKey;
                        // The key text must parse as a UInt32, or UInt32.Parse throws from inside
                        // this getter.
                        byTempCompensationTypeZero.BigUint = UInt32.Parse(key);
                        break;
                    }
                }
                // Example: a stored 0xFFFFFFFF gives the key "4294967295", which is not in the
                // dictionary, so the first key is stored and its text returned.
                return TempCompensationTypeZeroConverter.TempCompensationTypeZero[key];
            }
            set
            {
                // An unmatched name stores 0xFFFFFFFF, which the getter then replaces with the
                // first key.
                byTempCompensationTypeZero.BigUint = 0xFFFFFFFF;
                foreach (KeyValuePair<string, string> item in TempCompensationTypeZeroConverter.TempCompensationTypeZero)
                {
                    if (value == item.Value)
                    {
                        // The first entry whose display text matches sets the code, and the loop
                        // stops there.
                        byTempCompensationTypeZero.BigUint = UInt32.Parse(item.Key);
                        return;
                    }
                }
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Zero Temp Formula Coefficient A")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Zero Temp Formula Coefficient A")]
        public string ZeroTempFormulaCoefficientA
        {
            get
            {
                // Each coefficient property maps to one fixed slot of the array that is written as
                // five consecutive floats.
                return CommonSetting.MyToString(fTempCompensationCoefficientsZero[0]);
            }
            set
            {
                // The result of ToFloat goes straight into the array. It is written as a
                // little-endian float at the next write, with no range check.
                fTempCompensationCoefficientsZero[0] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Zero Temp Formula Coefficient B")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Zero Temp Formula Coefficient B")]
        public string ZeroTempFormulaCoefficientB
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsZero[1]);
            }
            set
            {
                fTempCompensationCoefficientsZero[1] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Zero Temp Formula Coefficient C")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Zero Temp Formula Coefficient C")]
        public string ZeroTempFormulaCoefficientC
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsZero[2]);
            }
            set
            {
                fTempCompensationCoefficientsZero[2] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Zero Temp Formula Coefficient D")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Zero Temp Formula Coefficient D")]
        public string ZeroTempFormulaCoefficientD
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsZero[3]);
            }
            set
            {
                fTempCompensationCoefficientsZero[3] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Zero Temp Formula Coefficient E")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Zero Temp Formula Coefficient E")]
        public string ZeroTempFormulaCoefficientE
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsZero[4]);
            }
            set
            {
                fTempCompensationCoefficientsZero[4] = CommonSetting.ToFloat(value);
            }
        }
        #region Sensi. Temp. Compensation
        [Category(" Basic Info")]
        [TypeConverter(typeof(TempCompensationTypeSensiConverter))]
        [Description("1 = Linear, ie y=Fx+G\n2 = Curve of the 2nd degree, ie y=Fx^2+Gx+H\n3 = Cubic curve, ie y=Fx^3+Gx^2+Hx+J\n4 = 4 equation curve, ie y=Fx^4+Gx^3+H^x2+Jx+K\n9 = Look up Table")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Sensi. Temp Compensation Type")]
        public string SensiTempCompensationType
        {
            get
            {
                string key = byTempCompensationTypeSensitivity.BigUint.ToString();
                // Same fallback as the zero compensation type: reading rewrites an unknown stored
                // type to the first key.
                if (!TempCompensationTypeSensiConverter.TempCompensationTypeSensi.ContainsKey(key))
                {
                    foreach (string strKey in TempCompensationTypeSensiConverter.TempCompensationTypeSensi.Keys)
                    {
                        key = strKey;
                        // Reading this property can change the stored type code, so showing the
                        // grid before a write can alter what gets written.
                        byTempCompensationTypeSensitivity.BigUint = UInt32.Parse(key);
                        break;
                    }
                }
                return TempCompensationTypeSensiConverter.TempCompensationTypeSensi[key];
            }
            set
            {
                byTempCompensationTypeSensitivity.BigUint = 0xFFFFFFFF;
                foreach (KeyValuePair<string, string> item in TempCompensationTypeSensiConverter.TempCompensationTypeSensi)
                {
                    if (value == item.Value)
                    {
                        byTempCompensationTypeSensitivity.BigUint = UInt32.Parse(item.Key);
                        return;
                    }
                }
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Sensi. Temp Formula Coefficient F")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Sensi. Temp Formula Coefficient F")]
        public string SensiTempFormulaCoefficientF
        {
            get
            {
                // F through K are slots 0 to 4 of the sensitivity array, in the order written to
                // the file.
                return CommonSetting.MyToString(fTempCompensationCoefficientsSensitivity[0]);
            }
            set
            {
                fTempCompensationCoefficientsSensitivity[0] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Sensi. Temp Formula Coefficient G")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Sensi. Temp Formula Coefficient G")]
        public string SensiTempFormulaCoefficientG
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsSensitivity[1]);
            }
            set
            {
                fTempCompensationCoefficientsSensitivity[1] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Sensi. Temp Formula Coefficient H")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Sensi. Temp Formula Coefficient H")]
        public string SensiTempFormulaCoefficientH
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsSensitivity[2]);
            }
            set
            {
                fTempCompensationCoefficientsSensitivity[2] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Sensi. Temp Formula Coefficient J")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Sensi. Temp Formula Coefficient J")]
        public string SensiTempFormulaCoefficientJ
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsSensitivity[3]);
            }
            set
            {
                fTempCompensationCoefficientsSensitivity[3] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Sensi. Temp Formula Coefficient K")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Sensi. Temp Formula Coefficient K")]
        public string SensiTempFormulaCoefficientK
        {
            get
            {
                return CommonSetting.MyToString(fTempCompensationCoefficientsSensitivity[4]);
            }
            set
            {
                fTempCompensationCoefficientsSensitivity[4] = CommonSetting.ToFloat(value);
            }
        }
        #endregion
        #region Humidity Compensation
        [Category(" Basic Info")]
        [TypeConverter(typeof(HumidityCompensationTypeConverter))]
        [Description("1 = Linear, ie y=Mx+N\n2 = Curve of the 2nd degree, ie y=Mx^2+Nx+P\n3 = Cubic curve, ie y=Mx^3+Nx^2+Px+Q\n4 = 4 equation curve, ie y=Mx^4+Nx^3+P^x2+Qx+R\n9 = Look up Table")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Humidity Compensation Type")]
        public string HumidityCompensationType
        {
            get
            {
                string key = byHumidityCompensationType.BigUint.ToString();
                // Same fallback: an unknown stored type is rewritten to the first key on read.
                if (!HumidityCompensationTypeConverter.HumidityCompensationType.ContainsKey(key))
                {
                    foreach (string strKey in HumidityCompensationTypeConverter.HumidityCompensationType.Keys)
                    {
                        key = strKey;
                        // As with the other two types, the parsed key is written back into the
                        // stored field during the read of the property.
                        byHumidityCompensationType.BigUint = UInt32.Parse(key);
                        break;
                    }
                }
                return HumidityCompensationTypeConverter.HumidityCompensationType[key];
            }
            set
            {
                byHumidityCompensationType.BigUint = 0xFFFFFFFF;
                foreach (KeyValuePair<string, string> item in HumidityCompensationTypeConverter.HumidityCompensationType)
                {
                    if (value == item.Value)
                    {
                        byHumidityCompensationType.BigUint = UInt32.Parse(item.Key);
                        return;
                    }
                }
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Humidity Formula Coefficient M")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Humidity Formula Coefficient M")]
        public string HumidityFormulaCoefficientM
        {
            get
            {
                // M, N, P, Q and R are slots 0 to 4 of the humidity array, in the order written to
                // the file.
                return CommonSetting.MyToString(fHumidityCompensationCoefficients[0]);
            }
            set
            {
                fHumidityCompensationCoefficients[0] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Humidity Formula Coefficient N")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Humidity Formula Coefficient N")]
        public string HumidityFormulaCoefficientN
        {
            get
            {
                return CommonSetting.MyToString(fHumidityCompensationCoefficients[1]);
            }
            set
            {
                fHumidityCompensationCoefficients[1] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Humidity Formula Coefficient P")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Humidity Formula Coefficient P")]
        public string HumidityFormulaCoefficientP
        {
            get
            {
                return CommonSetting.MyToString(fHumidityCompensationCoefficients[2]);
            }
            set
            {
                fHumidityCompensationCoefficients[2] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Humidity Formula Coefficient Q")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Humidity Formula Coefficient Q")]
        public string HumidityFormulaCoefficientQ
        {
            get
            {
                return CommonSetting.MyToString(fHumidityCompensationCoefficients[3]);
            }
            set
            {
                fHumidityCompensationCoefficients[3] = CommonSetting.ToFloat(value);
            }
        }
        [Category(" Basic Info")]
        [Description("Gas Humidity Formula Coefficient R")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Humidity Formula Coefficient R")]
        public string HumidityFormulaCoefficientR
        {
            get
            {
                return CommonSetting.MyToString(fHumidityCompensationCoefficients[4]);
            }
            set
            {
                fHumidityCompensationCoefficients[4] = CommonSetting.ToFloat(value);
            }
        }
        #endregion
        #endregion

        #region 4 - Size Lookup Table
        [Category(" Lookup Table")]
        [Description("B0: 0 - Encryption available; 1 - Encryption not available\nB1: 0 - SN as encryption key; 1 - Encryption key\nEncryption algorthim TBD(XXTEA)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Encryption Flag")]
        public EncryptionBitmap EncryptionFlag
        {
            get
            {
                return encryptionBitmap;
            }
            set
            {
                encryptionBitmap = value;
                // Only byte 0 of the stored flag is written, so the other three bytes keep their
                // values as read.
                byEncryptionFlag.BigUint2Byte[0] = encryptionBitmap.Bitmap;
            }

        }
        [Category(" Lookup Table")]
        [Description("Encryption Key")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Encryption Key")]
        public string EncryptionKey
        {
            get
            {
                // Shows all 32 key bytes. Only the first 16 take part in encryption, and only when
                // Bit01 is clear.
                return CommonSetting.BytesToString(byEncryptionKey);
            }
            set
            {
                // Longer keys are cut to 32 characters. Shorter ones overwrite only their own
                // length, so trailing old key bytes remain.
                if (value.Length > byEncryptionKey.Length)
                {
                    value = value.Substring(0, byEncryptionKey.Length);
                }
                // Encoding.ASCII gives one byte per character. Example: a key of 32 'x' bytes set
                // to "abc" becomes "abc" followed by 29 'x' bytes.
                Encoding.ASCII.GetBytes(value).CopyTo(byEncryptionKey, 0);
            }
        }
        [Category(" Lookup Table")]
        [Description("Row field unit is 'Concentration', eg. PPM")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Lookup Table Row Number")]
        public string TableRowNumber
        {
            get
            {
                return CommonSetting.MyToString(byTableRowNumber.BigUint);
            }
            set
            {
                uint nValue = CommonSetting.ToUint(value);
                // The row count is clamped to 1 through 20 (MaxRow), then the tables are
                // refreshed. Serialize first pulls the tables' edits into the raw arrays, which
                // RefreshTable copies back.
                if (nValue > MaxRow)
                {
                    // Example: 25 becomes 20. Since nValue is unsigned, the lower check below only
                    // catches 0, which becomes 1.
                    nValue = MaxRow;
                }
                if (nValue <= 0)
                {
                    nValue = 1;
                }
                byTableRowNumber.BigUint = nValue;
                // Stream.Null discards the bytes and is not a FileStream, so this write neither
                // encrypts nor recomputes checksums. Only its copying of views into the raw arrays
                // matters.
                Serialize(Stream.Null, FileAccess.Write);
                RefreshTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("Column field unit is 'Temperature', eg. K")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Lookup Table Column Number")]
        public string TableColumnNumber
        {
            get
            {
                return CommonSetting.MyToString(byTableColumnNumber.BigUint);
            }
            set
            {
                // Example: 12 becomes 8 and 0 becomes 1. Any count from 1 to 8 still leaves 8
                // columns in every block.
                uint nValue = CommonSetting.ToUint(value);
                // The column count is clamped to 1 through 8 (MaxColumn). The tables' edits are
                // kept as in TableRowNumber.
                if (nValue > MaxColumn)
                {
                    nValue = MaxColumn;
                }
                if (nValue <= 0)
                {
                    nValue = 1;
                }
                byTableColumnNumber.BigUint = nValue;
                // Pulls the table edits into the raw arrays, as the row setter does, before
                // RefreshTable copies them back into the views.
                Serialize(Stream.Null, FileAccess.Write);
                RefreshTable();
            }
        }
        /// <summary>
        /// Property grid handler. When a cell inside a table is edited, the table is assigned back
        /// through its own property so the setter syncs the combined and split views. The labels
        /// must match the DisplayName of each table property.
        /// </summary>
        public void PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only edits whose parent grid item holds a Table4Gas reach the switch. Edits to
            // top-level properties have a different parent value and are ignored here.
            if (e.ChangedItem.Parent.Value is Table4Gas)
            {
                Table4Gas tbl = (Table4Gas)(e.ChangedItem.Parent.Value);
                // The labels are DisplayName strings. An unknown label leaves the edit in the
                // table object only, and the other view is not updated.
                switch (e.ChangedItem.Parent.Label)
                {
                    case "All Lookup Tables":
                        {
                            // Assigning through the property runs ConvertFromAllTable, which
                            // pushes the combined grid back into the split views.
                            this.TableAll = tbl;
                            break;
                        }
                    case "Gas DAQ Chamber Temp":
                        {
                            // The table is assigned back through its own property, which rebuilds
                            // the combined grid from the split views.
                            this.Table1 = tbl;
                            break;
                        }
                    case "Gas DAQ Detector Temp":
                        {
                            this.Table2 = tbl;
                            break;
                        }
                    case "Gas DAQ IR Source Temp":
                        {
                            this.Table3 = tbl;
                            break;
                        }
                    case "Gas Concentrations":
                        {
                            this.Table4 = tbl;
                            break;
                        }
                    case "Gas Detect Count Lookup Table":
                        {
                            this.Table5 = tbl;
                            break;
                        }
                    case "Gas Reference Count Lookup Table":
                        {
                            this.Table6 = tbl;
                            break;
                        }
                    // This label belongs to the B01 table, exposed as Table7.
                    case "D01/R0*10^6 Lookup Table":
                        {
                            this.Table7 = tbl;
                            break;
                        }
                    // This label belongs to the B1 table, exposed as Table8.
                    case "B01-D1/R*10^6 Lookup Table":
                        {
                            this.Table8 = tbl;
                            break;
                        }
                }
            }
        }

        [Category(" Lookup Table")]
        [Description("All Lookup Tables")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("All Lookup Tables")]
        public Table4Gas TableAll
        {
            get
            {
                return tableLookup;
            }
            // Editing the combined grid pushes its values back into the split tables.
            set
            {
                // The new object replaces the combined view. The split views take its values now,
                // but the raw arrays wait for the next write.
                tableLookup = value;
                ConvertFromAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("Gas DAQ Chamber Temp (K*100)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas DAQ Chamber Temp")]
        public Table4Gas Table1
        {
            get
            {
                return tableChamberTemp;
            }
            set
            {
                // Editing one split table rebuilds the combined grid, so both views stay in step.
                tableChamberTemp = value;
                ConvertToAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("Gas DAQ Detector Temp (K*100)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas DAQ Detector Temp")]
        public Table4Gas Table2
        {
            get
            {
                return tableDetectorTemp;
            }
            set
            {
                tableDetectorTemp = value;
                ConvertToAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("Gas DAQ IR Source Temp (K*100)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas DAQ IR Source Temp")]
        public Table4Gas Table3
        {
            get
            {
                return tableIRSourceKey;
            }
            set
            {
                tableIRSourceKey = value;
                ConvertToAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("Gas Concentrations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Concentrations")]
        public Table4Gas Table4
        {
            get
            {
                return tableConcentrations;
            }
            set
            {
                tableConcentrations = value;
                ConvertToAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("Gas Detect Count Lookup Table")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Detect Count Lookup Table")]
        public Table4Gas Table5
        {
            get
            {
                return tableTableDetect;
            }
            set
            {
                // Cells are addressed row-major, 8 per row, the same p = j + i*8 indexing used by
                // the grid conversions and the raw array.
                tableTableDetect = value;
                ConvertToAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("Gas Reference Count Lookup Table")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Reference Count Lookup Table")]
        public Table4Gas Table6
        {
            get
            {
                return tableTableReference;
            }
            set
            {
                tableTableReference = value;
                ConvertToAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("B01 = D01/R0*10^6 Lookup Table")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("D01/R0*10^6 Lookup Table")]
        public Table4Gas Table7
        {
            get
            {
                return tableTableB01;
            }
            set
            {
                tableTableB01 = value;
                ConvertToAllTable();
            }
        }
        [Category(" Lookup Table")]
        [Description("B01-B1 = B01-D1/R*10^6 Lookup Table")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("B01-D1/R*10^6 Lookup Table")]
        public Table4Gas Table8
        {
            get
            {
                return tableTableB1;
            }
            set
            {
                tableTableB1 = value;
                ConvertToAllTable();
            }
        }
        #endregion

        #region User Calibration Data
        //Available: 0-Available; 1-not available
        //B0:Zero Calibration Data
        //B1:First Span Calibration Data

        [Category(" User Calibration Data")]
        [Description("Gas User Calib Available Bitmap")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Calib Available Bitmap")]
        public UserCalBitmap UserCaliBitmap
        {
            get
            {
                return userCalBitmap;
            }
            set
            {
                // The bitmap byte is copied into the stored field right away, and property
                // visibility is updated.
                userCalBitmap = value;
                // Only byte 0 of the stored field changes. The write path copies the same byte
                // again before writing.
                byUserCaliBitmap.BigUint2Byte[0] = userCalBitmap.Bitmap;
                UserCaliBitmapChanged();
            }

        }
        /// <summary>
        /// A cleared bit (Available) shows the matching zero or span properties. Bit00 is the zero
        /// data, and Bit01 through Bit05 are spans 1 to 5.
        /// </summary>
        public void UserCaliBitmapChanged()
        {
            // A span's concentration and its data are shown or hidden together, driven by the same
            // bit.
            CommonSetting.SetPropertyVisibility(this, "UserCaliZeroData", userCalBitmap.Bit00 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration1", userCalBitmap.Bit01 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan1Data", userCalBitmap.Bit01 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration2", userCalBitmap.Bit02 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan2Data", userCalBitmap.Bit02 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration3", userCalBitmap.Bit03 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan3Data", userCalBitmap.Bit03 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration4", userCalBitmap.Bit04 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan4Data", userCalBitmap.Bit04 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration5", userCalBitmap.Bit05 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan5Data", userCalBitmap.Bit05 == EnumAvailable.Available);
        }
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Zero Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Zero Calibration Data")]
        public int[] UserCaliZeroData
        {
            get
            {
                return intUserCaliDataZero;
            }
            set
            {
                // The array is replaced as given, and the write path writes every element. The
                // section layout therefore needs exactly six values.
                intUserCaliDataZero = value;
            }
        }
        [Category(" User Calibration Data")]
        [Description("1st span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Span Concentration 1")]
        public int UserSpanConcentration1
        {
            get
            {
                return intUserCaliSpan1;
            }
            set
            {
                // Stored as a signed int and written by BinaryWriter in little-endian order,
                // directly before the six values of span 1.
                intUserCaliSpan1 = value;
            }
        }
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 1 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Calib Span 1 Data")]
        public int[] UserCaliSpan1Data
        {
            get
            {
                return intUserCaliDataSpan1;
            }
            set
            {
                intUserCaliDataSpan1 = value;
            }
        }
        [Category(" User Calibration Data")]
        [Description("2nd span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Span Concentration 2")]
        public int UserSpanConcentration2
        {
            get
            {
                return intUserCaliSpan2;
            }
            set
            {
                intUserCaliSpan2 = value;
            }
        }
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 2 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Calib Span 2 Data")]
        public int[] UserCaliSpan2Data
        {
            get
            {
                return intUserCaliDataSpan2;
            }
            set
            {
                intUserCaliDataSpan2 = value;
            }
        }
        [Category(" User Calibration Data")]
        [Description("3rd span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Span Concentration 3")]
        public int UserSpanConcentration3
        {
            get
            {
                return intUserCaliSpan3;
            }
            set
            {
                intUserCaliSpan3 = value;
            }
        }
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 3 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Calib Span 3 Data")]
        public int[] UserCaliSpan3Data
        {
            get
            {
                return intUserCaliDataSpan3;
            }
            set
            {
                intUserCaliDataSpan3 = value;
            }
        }
        [Category(" User Calibration Data")]
        [Description("4th span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Span Concentration 4")]
        public int UserSpanConcentration4
        {
            get
            {
                return intUserCaliSpan4;
            }
            set
            {
                intUserCaliSpan4 = value;
            }
        }
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 4 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Calib Span 4 Data")]
        public int[] UserCaliSpan4Data
        {
            get
            {
                return intUserCaliDataSpan4;
            }
            set
            {
                intUserCaliDataSpan4 = value;
            }
        }
        [Category(" User Calibration Data")]
        [Description("5th span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Span Concentration 5")]
        public int UserSpanConcentration5
        {
            get
            {
                return intUserCaliSpan5;
            }
            set
            {
                intUserCaliSpan5 = value;
            }
        }
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 5 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas User Calib Span 5 Data")]
        public int[] UserCaliSpan5Data
        {
            get
            {
                return intUserCaliDataSpan5;
            }
            set
            {
                intUserCaliDataSpan5 = value;
            }
        }
        #endregion

        #region  Manufactory Calibration Data
        //Available: 0-Available; 1-not available
        //B0:Zero Calibration Data
        //B1:First Span Calibration Data
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [Description("Gas Manufactory Calib Available Bitmap")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Manufactory Calib Available Bitmap")]
        public FactoryCalBitmap ManufactoryCaliBitmap
        {
            get
            {
                return factoryCalBitmap;
            }
            set
            {
                // Copies the bitmap byte into the stored field and updates visibility, as for the
                // user bitmap.
                factoryCalBitmap = value;
                // Only byte 0 of the stored manufactory field changes. Visibility is then
                // refreshed from the new bitmap.
                byManufactoryCaliBitmap.BigUint2Byte[0] = factoryCalBitmap.Bitmap;
                ManufactoryCaliBitmapChanged();
            }

        }
        /// <summary>
        /// Same bit-to-property mapping as UserCaliBitmapChanged, applied to the manufactory
        /// properties.
        /// </summary>
        public void ManufactoryCaliBitmapChanged()
        {
            // Each manufactory span's concentration and data share one bit, as in the user
            // section.
            CommonSetting.SetPropertyVisibility(this, "ManuCaliZeroData", factoryCalBitmap.Bit00 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "SpanConcentration1", factoryCalBitmap.Bit01 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "ManuCaliSpan1Data", factoryCalBitmap.Bit01 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "SpanConcentration2", factoryCalBitmap.Bit02 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "ManuCaliSpan2Data", factoryCalBitmap.Bit02 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "SpanConcentration3", factoryCalBitmap.Bit03 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "ManuCaliSpan3Data", factoryCalBitmap.Bit03 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "SpanConcentration4", factoryCalBitmap.Bit04 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "ManuCaliSpan4Data", factoryCalBitmap.Bit04 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "SpanConcentration5", factoryCalBitmap.Bit05 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "ManuCaliSpan5Data", factoryCalBitmap.Bit05 == EnumAvailable.Available);
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas Manufactory Zero Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Manufactory Calib Zero Calibration Data")]
        public int[] ManuCaliZeroData
        {
            get
            {
                return intManufactoryCaliDataZero;
            }
            set
            {
                intManufactoryCaliDataZero = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [Description("1st span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Gas Span Concentration 1")]
        public int SpanConcentration1
        {
            get
            {
                return intManufactoryCaliSpan1;
            }
            set
            {
                intManufactoryCaliSpan1 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas Manufactory Span 1 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Manufactory Calib Span 1 Data")]
        public int[] ManuCaliSpan1Data
        {
            get
            {
                return intManufactoryCaliDataSpan1;
            }
            set
            {
                intManufactoryCaliDataSpan1 = value;
            }
        }
        /// <summary>
        /// Declared as not browsable here. ManufactoryCaliBitmapChanged sets its visibility from
        /// Bit02 after each read and each bitmap edit.
        /// </summary>
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [Description("2nd span calibration concentration (not zero)")]
        [Browsable(false)]
        [ReadOnly(false)]
        [DisplayName("Gas Span Concentration 2")]
        public int SpanConcentration2
        {
            get
            {
                return intManufactoryCaliSpan2;
            }
            set
            {
                intManufactoryCaliSpan2 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas Manufactory Span 2 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Manufactory Calib Span 2 Data")]
        public int[] ManuCaliSpan2Data
        {
            get
            {
                return intManufactoryCaliDataSpan2;
            }
            set
            {
                intManufactoryCaliDataSpan2 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [Description("3rd span calibration concentration (not zero)")]
        [Browsable(false)]
        [ReadOnly(false)]
        [DisplayName("Gas Span Concentration 3")]
        public int SpanConcentration3
        {
            get
            {
                return intManufactoryCaliSpan3;
            }
            set
            {
                intManufactoryCaliSpan3 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas Manufactory Span 3 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Manufactory Calib Span 3 Data")]
        public int[] ManuCaliSpan3Data
        {
            get
            {
                return intManufactoryCaliDataSpan3;
            }
            set
            {
                intManufactoryCaliDataSpan3 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [Description("4th span calibration concentration (not zero)")]
        [Browsable(false)]
        [ReadOnly(false)]
        [DisplayName("Gas Span Concentration 4")]
        public int SpanConcentration4
        {
            get
            {
                return intManufactoryCaliSpan4;
            }
            set
            {
                intManufactoryCaliSpan4 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas Manufactory Span 4 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Manufactory Calib Span 4 Data")]
        public int[] ManuCaliSpan4Data
        {
            get
            {
                return intManufactoryCaliDataSpan4;
            }
            set
            {
                intManufactoryCaliDataSpan4 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [Description("5th span calibration concentration (not zero)")]
        [Browsable(false)]
        [ReadOnly(false)]
        [DisplayName("Gas Span Concentration 5")]
        public int SpanConcentration5
        {
            get
            {
                return intManufactoryCaliSpan5;
            }
            set
            {
                intManufactoryCaliSpan5 = value;
            }
        }
        [Category("\x00A0" + "Manufactory Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas Manufactory Span 5 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("Manufactory Calib Span 5 Data")]
        public int[] ManuCaliSpan5Data
        {
            get
            {
                return intManufactoryCaliDataSpan5;
            }
            set
            {
                intManufactoryCaliDataSpan5 = value;
            }
        }
        #endregion

        [Category("\x00A0" + "X$ Gas Compensation")]
        [Description("X$ Gas A Compensation")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("X$ Gas A Compensation")]
        public GasCompensation GasCompensationA
        {
            get
            {
                // The table name is set on every get from the current gas number plus a letter, so
                // it follows gas number changes.
                gasCompensation[0].TableName = GasNumber + "A";
                return gasCompensation[0];
            }
            set
            {
                // Replaces the array element, so the next write and CalculateChksum use the new
                // object. Both call into it, so it must not be null.
                gasCompensation[0] = value;
            }
        }
        [Category("\x00A0" + "X$ Gas Compensation")]
        [Description("X$ Gas B Compensation")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("X$ Gas B Compensation")]
        public GasCompensation GasCompensationB
        {
            get
            {
                // Example: gas number "2" gives the table name "2B".
                gasCompensation[1].TableName = GasNumber + "B";
                return gasCompensation[1];
            }
            set
            {
                gasCompensation[1] = value;
            }
        }
        [Category("\x00A0" + "X$ Gas Compensation")]
        [Description("X$ Gas C Compensation")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("X$ Gas C Compensation")]
        public GasCompensation GasCompensationC
        {
            get
            {
                gasCompensation[2].TableName = GasNumber + "C";
                return gasCompensation[2];
            }
            set
            {
                gasCompensation[2] = value;
            }
        }
        [Category("\x00A0" + "X$ Gas Compensation")]
        [Description("X$ Gas D Compensation")]
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("X$ Gas D Compensation")]
        public GasCompensation GasCompensationD
        {
            get
            {
                gasCompensation[3].TableName = GasNumber + "D";
                return gasCompensation[3];
            }
            set
            {
                gasCompensation[3] = value;
            }
        }
        #region
        /// <summary>
        /// Computes a 32-bit wrapping byte sum for each 512-byte section of the plain (unencrypted)
        /// layout, then the sums for each gas compensation. With 4-byte BigEndianInt fields, the
        /// sections start at 0, 512, 3072 and 3584, and each checksum field sits in the last 4
        /// bytes of its section.
        /// </summary>
        public void CalculateChksum()
        {
            MemoryStream ms = new MemoryStream();
            // Serializing to a MemoryStream writes the plain layout with the current checksum
            // fields. The sums below read only the data ranges before them.
            Serialize(ms, FileAccess.Write);
            // GetBuffer returns the stream's internal array, which can be longer than the bytes
            // written. The ranges below stay within the first 4091 bytes.
            byte[] bytes = ms.GetBuffer();
            uint chkSum = 0;
            // Sums bytes 0 through 506 of section 1. The header fields and the 336 reserved bytes
            // end at offset 508.
            for (int i = 0; i < 507 && i < bytes.Length; i++)
            {
                // Example: if every byte in this range were 0xFF, the sum would be 507 * 255 =
                // 129285.
                chkSum += bytes[i];
            }
            // BitConverter uses machine byte order. On a little-endian machine, 129285 is stored
            // as the bytes 05 F9 01 00.
            byCheckSum1 = BitConverter.GetBytes(chkSum);
            chkSum = 0;
            // Section 2 covers the encryption flag, the key and the plain table block, summing
            // bytes 512 through 3066. For encrypted file output this value is overwritten in
            // Serialize.
            for (int i = 512; i < 3067 && i < bytes.Length; i++)
            {
                // Example: 2555 bytes of 0xFF would sum to 651525. The uint sum would only wrap
                // after more than sixteen million such bytes.
                chkSum += bytes[i];
            }
            byCheckSum2 = BitConverter.GetBytes(chkSum);
            chkSum = 0;
            // Section 3 holds the user calibration data: bitmap, zero data, five span values with
            // their data, and 340 reserved bytes, summing bytes 3072 through 3578.
            for (int i = 3072; i < 3579 && i < bytes.Length; i++)
            {
                // Like section 1, this range is 507 bytes long, starting at the section's first
                // byte.
                chkSum += bytes[i];
            }
            byCheckSum3 = BitConverter.GetBytes(chkSum);
            chkSum = 0;
            // Section 4 is the manufactory calibration data with the same layout, summing bytes
            // 3584 through 4090.
            for (int i = 3584; i < 4091 && i < bytes.Length; i++)
            {
                // Same 507-byte range length, starting at the manufactory section's first byte.
                chkSum += bytes[i];
            }
            byCheckSum4 = BitConverter.GetBytes(chkSum);
            for (int i = 0; i < 4; i++)
            {
                // Each GasCompensation keeps its own checksum. All four must already exist, which
                // a prior read or NewLarkGas guarantees.
                gasCompensation[i].CalculateChksum();
            }
        }

        public void WriteToStream(StreamWriter sw)
        {
            // Writes a single formatted line, unlike WriteToFile, which lists every property.
            // DumpObjects calls this when a LarkGas is itself a property value.
            sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
        }

        public void WriteToXML(XmlWriter writer)
        {
        }

        public void Serialize(Stream fs)
        {
        }

        public void Deserialize(Stream fs)
        {
        }

        /// <summary>
        /// Serialize(Stream) writes nothing, so this returns an empty array.
        /// </summary>
        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            Serialize(ms);
            return ms.ToArray();
        }

        public byte[] ToBinaryBytes()
        {
            return ToBytes();
        }

        /// <summary>
        /// Fixes the order in which the properties are listed. Names missing here are still
        /// returned.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The entries must be member names, not DisplayName text. A misspelled entry is
            // skipped and does not affect the position of the others.
            string[] actProp = new string[] {
                "MapVersion",
                "SensorType",
                "SensorSN",
                "GasNumber",
                "SensorSubType",
                "GasRange1",
                "GasRange2",
                "AlarmLimit1",
                "AlarmLimit2",
                "AlarmSTEL",
                "AlarmTWA",
                "SignalPolarity",
                "DriftAlarm",
                "DivideFactor",
                "DisplayResolution",
                "DecimalPoint",
                "CalibrationType",
                "MinimumCalibrationValue",
                "WarmupTime",
                "ZeroTempCompensationType",
                "ZeroTempFormulaCoefficientA",
                "ZeroTempFormulaCoefficientB",
                "ZeroTempFormulaCoefficientC",
                "ZeroTempFormulaCoefficientD",
                "ZeroTempFormulaCoefficientE",
                "SensiTempCompensationType",
                "SensiTempFormulaCoefficientF",
                "SensiTempFormulaCoefficientG",
                "SensiTempFormulaCoefficientH",
                "SensiTempFormulaCoefficientJ",
                "SensiTempFormulaCoefficientK",
                "HumidityCompensationType",
                "HumidityFormulaCoefficientM",
                "HumidityFormulaCoefficientN",
                "HumidityFormulaCoefficientP",
                "HumidityFormulaCoefficientQ",
                "HumidityFormulaCoefficientR",
                "UserCaliBitmap",
                "UserCaliZeroData",
                "UserSpanConcentration1",
                "UserCaliSpan1Data",
                "UserSpanConcentration2",
                "UserCaliSpan2Data",
                "UserSpanConcentration3",
                "UserCaliSpan3Data",
                "UserSpanConcentration4",
                "UserCaliSpan4Data",
                "UserSpanConcentration5",
                "UserCaliSpan5Data",
                "ManufactoryCaliBitmap",
                "ManuCaliZeroData",
                "SpanConcentration1",
                "ManuCaliSpan1Data",
                "SpanConcentration2",
                "ManuCaliSpan2Data",
                "SpanConcentration3",
                "ManuCaliSpan3Data",
                "SpanConcentration4",
                "ManuCaliSpan4Data",
                "SpanConcentration5",
                "ManuCaliSpan5Data",
                "EncryptionFlag",
                "EncryptionKey", 
                "TableRowNumber",
                "TableColumnNumber",
                "TableAll",
                "Table1",
                "Table2",
                "Table3",
                "Table4",
                "Table5",
                "Table6",
                "Table7",
                "Table8",
            };
            // Sorting with a name list puts the listed properties first, in list order, ahead of
            // any that are not listed.
            return TypeDescriptor.GetProperties(GetType(), attributes).Sort(actProp);
        }
        #endregion
    }
}
