/*
 * Checks that DebugMsg.Msg reaches an added trace listener with a Foundation.IO: prefix, and that
 * DebugMsg.Collecting is true.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Brimerel.Prometheus.IoWrapper.Tests
{
    public class DebugMsgTests
    {
        [Fact]
        public void MsgWritesTaggedMessageToTrace()
        {
            var text = new StringWriter();
            var listener = new TextWriterTraceListener(text);
            Trace.Listeners.Add(listener);
            try
            {
                DebugMsg.Msg("hello from a test");
                Trace.Flush();
            }
            finally
            {
                // Removed in finally so the StringWriter listener does not stay in the global
                // Trace.Listeners.
                Trace.Listeners.Remove(listener);
            }

            Assert.True(DebugMsg.Collecting);
            Assert.Contains("Foundation.IO: hello from a test", text.ToString());
        }
    }
}
