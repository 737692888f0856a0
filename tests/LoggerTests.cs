/*
 * Configures log4net from in-memory XML with a memory appender on the root at level ALL, then
 * checks that both WriteLog helpers reach it: the byte one at Debug, each byte as two hex digits
 * and a space after the prefix, the text one at Error.
 */
using System.Linq;
using System.Xml;
using log4net.Appender;
using log4net.Core;
using Xunit;

namespace LanroNo.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void BothLogHelpersReachTheAppenderThatTheConfigurationNames()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<log4net><appender name='Memory' type='log4net.Appender.MemoryAppender' />" +
                        "<root><level value='ALL' /><appender-ref ref='Memory' /></root></log4net>");
            log4net.Config.XmlConfigurator.Configure(doc.DocumentElement);
            // Single fails unless exactly one appender is named Memory.
            MemoryAppender memory = (MemoryAppender)log4net.LogManager.GetRepository().GetAppenders().Single(a => a.Name == "Memory");

            LanroNo.Logger.LogHelper.WriteLog(typeof(LoggerTests), new byte[] { 0x0A, 0xFF }, "rx ");
            BitMap.Protocol.LogHelper.WriteLog(typeof(LoggerTests), "map failed");

            LoggingEvent[] events = memory.GetEvents();
            Assert.Contains(events, e => e.RenderedMessage == "rx 0A FF " && e.Level == Level.Debug);
            Assert.Contains(events, e => e.RenderedMessage == "map failed" && e.Level == Level.Error);
        }
    }
}
