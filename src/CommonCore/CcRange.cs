/*
 * Creates a Range object of the data assembly from two doubles through the (double, double)
 * constructor that LoadType finds, and exposes it through GetObject.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    class CcRange : IwRange
    {
        private static Assembly m_asm;

        static ConstructorInfo m_ctor;

        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Must run first, because Type_Range is set by CcScanEventBuilder.
            CcScanEventBuilder.LoadType(data, writer, reader);

            m_ctor = CcScanEventBuilder.Type_Range.GetConstructor(new Type[] { typeof(double), typeof(double) });

            if (m_ctor == null)
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of Range from " + data.GetName());
        }

        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly nwAsm = AssemblyHelper.NwDataAssembly;

                LoadType(nwAsm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);

                m_asm = nwAsm;
            }
        }

        object m_range;

        internal CcRange(double low, double high)
        {
            LoadType();

            // Debug Hilfe: Aufruf von Konstruktoren verfolgen
            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("Creating CcRange({0}, {1})", low, high));

            // Both values are passed to the constructor unchanged, low first and then high.
            m_range = m_ctor.Invoke(new object[] { low, high });
        }

        /// <summary>
        /// Returns the same reference held in m_range, so callers can hand it to the data assembly.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
                DebugMsg.Msg("CcRange content ACCESS");

            return m_range;
        }
    }
}
