/*
 * Acts as a static front for one shared DebugMsgBase, created when the type loads, and forwards
 * collection state and messages to it. The one-argument Msg always passes force as true.
 */
using System.Diagnostics.CodeAnalysis;

namespace Brimerel.Prometheus.IoWrapper
{
    [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
    public static class DebugMsg
    {
        public static bool Collecting
        {
            get
            {
                return m_base.Collecting;
            }
        }
        public static void Msg (string msg, bool force)
        {
            m_base.Msg (msg, force);
        }
        public static void Msg (string msg)
        {
            Msg(msg, true);
        }
        static DebugMsgBase m_base = new DebugMsgBase("Foundation.IO", true);
    }
}
