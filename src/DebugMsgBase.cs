using System.Diagnostics;

namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Writes debug messages, prefixed with their tag, to System.Diagnostics.Trace.
    /// </summary>
    public class DebugMsgBase
    {
        private readonly string m_tag;

        public DebugMsgBase(string tag, bool collecting)
        {
            m_tag = tag;
            Collecting = collecting;
        }

        /// <summary>
        /// While false, only forced messages are written.
        /// </summary>
        public bool Collecting { get; private set; }

        public void Msg(string msg, bool force)
        {
            if (Collecting || force)
            {
                Trace.WriteLine(msg, m_tag);
            }
        }
    }
}
