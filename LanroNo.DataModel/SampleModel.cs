/*
 * Holds one sensor's calibration tables. These are three 8-cell temperature rows shared by all
 * gases and, for each of four gases, a 20-entry concentration vector, 8×20 Det, Ref and B grids
 * and an 8-cell B0 row. The default constructor fills every cell with uint.MaxValue. The DataTable
 * constructor reads the tables back from 64-row gas blocks. ToDataTable writes that layout: first
 * the values, then the concentrations in column 1, then the row names in column 0.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Data;

namespace LanroNo.DataModel
{
    public class SampleModel
    {
        private const int TEMPNUMBER = 8;
        private const int CONCENTRATIONNUMBER = 20;
        private const int MaxGas = 4;
        public LookupTableAbstract DAQChamberTempLookupTable;
        public LookupTableAbstract DetectorTempLookupTable;
        public LookupTableAbstract LampTempLookupTable;
        public LookupTableAbstract[] DetLookupTable;
        public LookupTableAbstract[] RefLookupTable;
        public LookupTableAbstract[] B0LookupTable;
        public LookupTableAbstract[] BLookupTable;
        public LookupTableAbstract[] ConcentrationVector;

        public SampleModel()
        {
            DAQChamberTempLookupTable = new LookupTableAbstract(TEMPNUMBER, 1, uint.MaxValue);
            DetectorTempLookupTable = new LookupTableAbstract(TEMPNUMBER, 1, uint.MaxValue);
            LampTempLookupTable = new LookupTableAbstract(TEMPNUMBER, 1, uint.MaxValue);
            ConcentrationVector = new LookupTableAbstract[MaxGas];
            DetLookupTable = new LookupTableAbstract[MaxGas];
            RefLookupTable = new LookupTableAbstract[MaxGas];
            B0LookupTable = new LookupTableAbstract[MaxGas];
            BLookupTable = new LookupTableAbstract[MaxGas];
            for (int i = 0;i<MaxGas;++i)
			{
                ConcentrationVector[i] = new LookupTableAbstract(1, CONCENTRATIONNUMBER, uint.MaxValue);
                DetLookupTable[i] = new LookupTableAbstract(TEMPNUMBER, CONCENTRATIONNUMBER, uint.MaxValue);                
                RefLookupTable[i] = new LookupTableAbstract(TEMPNUMBER, CONCENTRATIONNUMBER, uint.MaxValue);
                B0LookupTable[i] = new LookupTableAbstract(TEMPNUMBER, 1, uint.MaxValue);
                BLookupTable[i] = new LookupTableAbstract(TEMPNUMBER, CONCENTRATIONNUMBER, uint.MaxValue);
            }			 
        }

        /// <summary>
        /// Reads rows 0 to 2, columns 2 to 9, as the chamber, detector and lamp temperature rows.
        /// Then it reads one block per gas starting at row 3: Det and the concentration vector
        /// (column 1) from the same 20 rows, Ref from the next 20, B0 from one row and B from the
        /// next 20.
        /// </summary>
        public SampleModel(ref DataTable dt)
        {
            ConcentrationVector = new LookupTableAbstract[MaxGas];
            DetLookupTable = new LookupTableAbstract[MaxGas];
            RefLookupTable = new LookupTableAbstract[MaxGas];
            B0LookupTable = new LookupTableAbstract[MaxGas];
            BLookupTable = new LookupTableAbstract[MaxGas];
            int rowNum = 0;
            int colBegin = 2;
            int colNum = colBegin + TEMPNUMBER - 1;
            DAQChamberTempLookupTable = LookupTableAbstract.NewInstance(ref dt, rowNum, colBegin, rowNum, colNum);            
            rowNum++;
            colNum = colBegin + TEMPNUMBER - 1;
            DetectorTempLookupTable = LookupTableAbstract.NewInstance(ref dt, rowNum, colBegin, rowNum, colNum);
            rowNum++;
            colNum = colBegin + TEMPNUMBER - 1;
            LampTempLookupTable = LookupTableAbstract.NewInstance(ref dt, rowNum, colBegin, rowNum, colNum);
            rowNum++;
            for (int i = 0; i < MaxGas; ++i)
            {
                //det-C-T
                colNum = rowNum + CONCENTRATIONNUMBER - 1;
                // colNum here holds the last row of the range and is passed as endRow; e.g. gas 0
                // reads Det from rows 3 to 22.
                DetLookupTable[i] = LookupTableAbstract.NewInstance(ref dt, rowNum, colBegin, colNum, colBegin + TEMPNUMBER - 1);
                //C-Vector
                ConcentrationVector[i] = LookupTableAbstract.NewInstance(ref dt, rowNum, 1, colNum, 1);
                rowNum += CONCENTRATIONNUMBER;
                //ref-C-T
                colNum = rowNum + CONCENTRATIONNUMBER - 1;
                RefLookupTable[i] = LookupTableAbstract.NewInstance(ref dt, rowNum, colBegin, colNum, colBegin + TEMPNUMBER - 1);
                rowNum += CONCENTRATIONNUMBER;
                //B0
                colNum = rowNum;
                B0LookupTable[i] = LookupTableAbstract.NewInstance(ref dt, rowNum, colBegin, rowNum, colBegin + TEMPNUMBER - 1);//B0-T lookuptable
                rowNum++;
                //B-C-T
                colNum = rowNum + CONCENTRATIONNUMBER - 1;
                BLookupTable[i] = LookupTableAbstract.NewInstance(ref dt, rowNum, colBegin, colNum, colBegin + TEMPNUMBER - 1);
                rowNum = rowNum + CONCENTRATIONNUMBER;

                // Skips the three temperature rows that ToDataTable repeats at the start of each
                // gas block. Gas 1 therefore starts at row 67 = 3 + 64, where its written Det rows
                // begin.
                rowNum+=3;
            }
        }

        /// <summary>
        /// Builds the Name (string) and Concentration (UInt32) columns plus Temp-1 to Temp-8, which
        /// is the width LookupTableAbstract.FlushData fills. The values must be flushed before
        /// naming, because naming writes into rows that already exist.
        /// </summary>
        public DataTable ToDataTable()
        {
            DataTable dt = new DataTable();        

            dt.Columns.Add(new DataColumn()
            {
                ColumnName = "Name",
                DataType = System.Type.GetType("System.String")
            });
            dt.Columns.Add(new DataColumn()
            {
                ColumnName = "Concentration",
                DataType = System.Type.GetType("System.UInt32")
            });
            for (int i = 0; i < TEMPNUMBER; ++i)
            {
                dt.Columns.Add(new DataColumn()
                {
                    ColumnName = "Temp-" + (i + 1).ToString(),
                    DataType = System.Type.GetType("System.UInt32")
                });
            }
            

            FlushData(ref dt);

            NamingTemperatureRows(ref dt);

            return dt;
        }

        /// <summary>
        /// For each gas, appends 64 rows: the three shared temperature rows again, then Det 20, Ref
        /// 20, B0 1 and B 20. Gas i's block therefore starts at row 64 * i.
        /// </summary>
        private void FlushData(ref DataTable dt)
        {
            for (int i = 0; i < MaxGas; ++i)
            {
                DAQChamberTempLookupTable.FlushData(ref dt);
                DetectorTempLookupTable.FlushData(ref dt);
                LampTempLookupTable.FlushData(ref dt);
                DetLookupTable[i].FlushData(ref dt);
                RefLookupTable[i].FlushData(ref dt);
                B0LookupTable[i].FlushData(ref dt);
                BLookupTable[i].FlushData(ref dt);
            }
            FlushConsentrationData(ref dt);
        }

        private void NamingTemperatureRows(ref DataTable dt)
        {
            List<string> strList = new List<string>();
            strList.Add("Chamber");
            strList.Add("Detector");
            strList.Add("Lamp");

            for (int i = 0; i < CONCENTRATIONNUMBER; ++i)
            {
                strList.Add("Det(Conc-" + (i + 1).ToString() + ")");
            }

            for (int i = 0; i < CONCENTRATIONNUMBER; ++i)
            {
                strList.Add("Ref(Conc-" + (i + 1).ToString() + ")");
            }

            strList.Add("B0");

            for (int i = 0; i < CONCENTRATIONNUMBER; ++i)
            {
                strList.Add("B0-B(Conc-" + (i + 1).ToString() + ")");
            }

            // There are 64 labels per gas (3 temperature, 20 Det, 20 Ref, 1 B0, 20 B), matching
            // the rows FlushData writes per gas. The labels replace the uint.MaxValue placeholders
            // in column 0.
            const int typeNumber = 4 + 3 * CONCENTRATIONNUMBER;
            for (int i = 0; i < MaxGas; ++i)
            {
                for (int j = 0; j < strList.Count; ++j)
                {
                    dt.Rows[typeNumber * i + j][0] = "Gas" + (i + 1).ToString() + ":" + strList[j];
                }            
            }            
        }

        /// <summary>
        /// Copies each concentration j into column 1 of the gas block's Det row (3 + j), Ref row
        /// (23 + j) and B row (44 + j); e.g. gas 1, j 0 writes rows 67, 87 and 108. The temperature
        /// and B0 rows keep an empty Concentration cell.
        /// </summary>
        private void FlushConsentrationData(ref DataTable datatable)
        {
            const int typeNumber = 4 + 3 * CONCENTRATIONNUMBER;
            //write vectorC value
            for (int i = 0; i < MaxGas; ++i)
            {
                for (int j = 0; j < ConcentrationVector[i].Rows; ++j)
                {
                    //det-c
                    for (int k = 0; k < 2; ++k)
                    {
                        datatable.Rows[i * typeNumber + 3 + j
                            + CONCENTRATIONNUMBER * k][1] = ConcentrationVector[i].GetValue(0, j);
                    }
                    //B-c
                    datatable.Rows[i * typeNumber + 4 + j + 2*CONCENTRATIONNUMBER][1] = ConcentrationVector[i].GetValue(0, j);
                }
            }
        }

    }
}
