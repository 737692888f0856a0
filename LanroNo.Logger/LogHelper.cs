/*
 * Writes messages to log4net loggers looked up by the given type: exception messages at Error,
 * plain text and memory totals at Info, and byte or double arrays flattened into one Debug line.
 */
using System;
using log4net;

namespace LanroNo.Logger
{
    public static class LogHelper
    {
        private const bool SWITCHER = true;

        /// <summary>
        /// 写错误msg
        /// </summary>
        public static void WriteLog(Type t, Exception ex)
        {
            ILog log = LogManager.GetLogger(t);
            log.Error(ex.Message);
        }

        /// <summary>
        /// 写内存使用msg
        /// </summary>
        public static void LogMemory(Type t)
        {
            ILog log = LogManager.GetLogger(t);
            // Passing false reads the current heap estimate without forcing a garbage collection
            // first.
            log.Info(String.Format("Total memory: {0} bytes", GC.GetTotalMemory(false)));
        }
	
        /// <summary>
        /// 写信息msg
        /// </summary>
        public static void WriteLog(Type t, string msg)
        {
            ILog log = LogManager.GetLogger(t);
            log.Info(msg);
        }
        /// <summary>
        /// 写Byte
        /// </summary>
        public static void WriteLog(Type t, byte[] data, string header="")
        {
            // A null array writes nothing.
            if (data == null)
            {
                return;
            }
            string line = string.Empty;
            for (int index = 0; index < data.Length; index++)
            {
                // Each byte becomes two uppercase hex digits plus a space, so {0x0A, 0xFF} logs as
                // the header followed by "0A FF ".
                line += string.Format("{0:X2} ", data[index]);
            }
            ILog log = LogManager.GetLogger(t);
            log.Debug(header + line);
        }

        /// <summary>
        /// 写double[]
        /// </summary>
        public static void WriteLog(Type t, double[] data)
        {
            string line = string.Empty;
            // A null array throws here when Length is read.
            for (int index = 0; index < data.Length; index++)
            {
                // Each value is followed by a plus sign, so {1.5, 2} gives "1.5+2+", formatted
                // with the current culture.
                line += string.Format("{0}+", data[index]);
            }
            ILog log = LogManager.GetLogger(t);
            log.Debug(line);
        }
    }
}
