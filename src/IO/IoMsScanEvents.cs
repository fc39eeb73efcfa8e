/*
 * Wraps a scan event table object whose type is loaded at run time from the IO assembly, and fills
 * it segment by segment through IwScanEventsBuilder. LoadType resolves the Segments count property
 * and the Insert method once per process. AddSegment reads the segment count and increments it,
 * then inserts each scan event with a number that packs the segment index and the event's position
 * together.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    class IoMsScanEvents : IwScanEventsBuilder
    {
        private static Assembly m_asm = null;
        private static Type m_msScanEventType;

        #region Informations on access to parameters in IO.MsScanEvents
        private static PropertyInfo m_segments = null;
        private static MethodInfo m_methodInsert = null;
        #endregion Informations on access to parameters in IO.MsScanEvents

        internal static void LoadType(Assembly asm)
        {
            m_msScanEventType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".MsScanEvents");
            Type eventType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ScanEvent");
            m_msScanEventType.GetMethods();
            m_msScanEventType.GetProperties();
            m_segments = m_msScanEventType.GetProperty("Segments", typeof(int));
            // Insert is matched on the loaded ScanEvent type, an int event number and a bool. The
            // wrapper must therefore pass the inner scan event object, not the IoScanEvent
            // wrapper.
            m_methodInsert = m_msScanEventType.GetMethod("Insert", new Type[] { eventType, typeof(int), typeof(bool) });

            if ((m_segments == null)
             || (m_methodInsert == null))
            {
                throw new ReflectionTypeLoadException(new Type[] { }, new Exception[] { }, "Error loading all properties of MSScanEvent from " + asm.GetName());
            }
        }
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly t_asm = AssemblyHelper.IoAssembly;
                LoadType(t_asm);
                m_asm = t_asm;
            }
        }

        #region Constructors
        internal IoMsScanEvents()
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating IoMSScanEvent()");
            m_msScanEvents = AssemblyHelper.CreateAssemblyTypeObject(m_msScanEventType, new Type[] { }, null);

        }   // IoMsScanEvents()
        #endregion Constructors

        #region Data (Wrapper object for IO object IoMSScanEvents)
        private object m_msScanEvents = null;
        #endregion Data

        #region IwMemberAccess
        public object GetObject()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("MsScanEvents FOUNDATION ACCESS");

            return m_msScanEvents;
        }
        #endregion IwMemberAccess

        #region IwScanEvents properties
        int Segments
        {
            get
            {
                int t_result = (int)m_segments.GetValue(m_msScanEvents, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("MsScanEvents.Segments -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("MsScanEvents.Segments = {0}", value));

                m_segments.SetValue(m_msScanEvents, value, null);
            }
        }

        /// <summary>
        /// Unwraps the scan event to its inner object, passing null through as null, and boxes the
        /// number and the flag for the reflective call. The log line is written after the call, so
        /// an Insert that throws is not logged.
        /// </summary>
        void Insert(IoScanEvent scanEvent, int eventNum, bool recordEventNumInScanEvent)
        {
            object t_scanEvent = scanEvent == null ? null : scanEvent.GetObject();
            object t_eventNum = eventNum;
            object t_recordEventNumInScanEvent = recordEventNumInScanEvent;

            m_methodInsert.Invoke(m_msScanEvents, new object[] { t_scanEvent, t_eventNum, t_recordEventNumInScanEvent });

            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("MsScanEvents.Insert({0},{1},{2})", t_scanEvent, t_eventNum, t_recordEventNumInScanEvent));
        }
        #endregion IwScanEvents properties

        #region IwScanEventsBuilder
        public void AddSegment(IEnumerable<IwScanEventBuilder> scanEvents)
        {
            // The current count becomes the index of the new segment. A table holding 2 segments
            // gets segment 2, and the count becomes 3 before any event is inserted.
            int t_segment = Segments;
            Segments = (t_segment + 1);
            int t_event = 0;
            // Each element must be an IoScanEvent, because the foreach casts to that type and any
            // other builder throws InvalidCastException.
            foreach (IoScanEvent se in scanEvents)
            {
                //         segment  << 16     | event
                int t_eventNum = (t_segment << 16) | t_event;
                // The segment index fills the upper bits and the event position fills the low 16
                // bits; for segment 2, event 3 the number is (2 << 16) | 3 = 131075. The call
                // passes true for recordEventNumInScanEvent.
                Insert(se, t_eventNum, true);
                t_event++;
            }
        }
        #endregion IwScanEventsBuilder
    }   // class IoMsScanEvents
}   // namespace Brimerel.Prometheus.IoWrapper.IO
