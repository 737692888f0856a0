/*
 * Exception that records the RefID of a faulty position. The overridden Message formats RefID into
 * a fixed Chinese text.
 */
using System;

namespace LanroNo.DataModel
{
    public class ExcelDataInvalidException : Exception
    {
        public int RefID { get; set; }
        public ExcelDataInvalidException(int refID)
            :base()
        {
            RefID = refID;
        }

        public override string Message
        {
            get
            {
                return string.Format("Excel文件的{0}位置数据有误，需填写正确。", RefID);
            }
        }
    }
}
