/*
 * Thin wrappers over log4net that look up a logger for the given type on every call. Exceptions
 * and plain messages are logged at Error level. Byte and double arrays are flattened into one line
 * and logged at Info level: bytes as two-digit hex, each followed by a space, and doubles each
 * followed by '+'. For example, {0x0A, 0xFF} logs as "0A FF " and {2, 3} logs as "2+3+".
 */
using System;
using log4net;

namespace BitMap.Protocol
{
    public static class LogHelper
    {
        const bool SWITCHER = true;

        public static void WriteLog(Type t, Exception ex)
        {
            ILog log = LogManager.GetLogger(t);
            log.Error("Error", ex);
        }

        public static void WriteLog(Type t, string msg)
        {
            ILog log = LogManager.GetLogger(t);
            log.Error(msg);
        }

        public static void WriteLog(Type t, byte[] data)
        {
            string msg = string.Empty;

            for (int i = 0; i < data.Length; i++)
            {
                msg += String.Format("{0:X2} ", data[i]);
            }

            ILog log = LogManager.GetLogger(t);
            log.Info(msg);
        }

        public static void WriteLog(Type t, double[] data)
        {
            string msg = string.Empty;

            for (int i = 0; i < data.Length; i++)
            {
                msg += String.Format("{0}+", data[i]);
            }

            ILog log = LogManager.GetLogger(t);
            log.Info(msg);
        }
    }
}
