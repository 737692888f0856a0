/*
 * Holds constants shared by the protocol classes, one static Excel Application field, and the
 * TrimChar helper. The constants are buffer sizes derived from 1024, the dump-line format, a
 * registry key path and the property-grid category names.
 */
using System;
using System.Data.SqlClient;
using Excel = Microsoft.Office.Interop.Excel;

namespace BitMap.Protocol
{
    public class ConstSetting
    {
		// Parameters setting
		public const int SensorMapSize = 1024;
		/// <summary>
		/// Three times the 1024 base, so 3072.
		/// </summary>
		public const int SensorMapSize3K = SensorMapSize*3;
		public const int SerialNumberSize = 10;
		public const int SensorNameSize = 5;
		public const int SensorName2Size = 10;
		public const int CommentLength = 20;

        /// <summary>
        /// Format string with one slot; the WriteToStream methods fill it with the object's
        /// ToString, so an empty ToString yields "BitMap - ".
        /// </summary>
        public const string DUMPLINE = "BitMap - {0}";
        public const string NA = "";

		public const char RevA='A';
		public static Microsoft.Office.Interop.Excel.Application xApp;
        /// <summary>
        /// registry key name
        /// </summary>
        public const string RegistryKeyName = @"SOFTWARE\Lark\MRU";

		// Property Grid category name
		public const string categoryBasic = " Basic Info";		    //0 Basic
		public const string categoryTable4Gas = " Lookup Table";	//1 Table4Gas
		public const string categoryUserCalibData = " User Calibration Data";	        //2 UserCalibData
		public const string categoryCalibData = "\u00A0Manufactory Calibration Data";	        //3 CalibData
		/// <summary>
		/// Categories 3 and 4 begin with a non-breaking space (U+00A0), not an ordinary space; the
		/// same strings are repeated in LarkGasCalibration4, so any edit has to stay
		/// character-identical there.
		/// </summary>
		public const string categorySystemValue = "\u00A0X$ Gas Compensation";		//4 SensorValue
		public const string categoryDefaultValue = "Default Sensor Value";



        /// <summary>
        /// Returns exactly the two leading characters the category names use, space and U+00A0, so
        /// a Trim with this array removes both kinds.
        /// </summary>
        public static Char[] TrimChar()
        {
            return new Char[] {' ', '\xa0' };
        }
    }
}
