using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Wraps a native ScanEvent built from a scan event builder and turns it into a filter string.
    /// </summary>
    internal class CcScanEvent
    {
        /// <summary>
        /// The assembly the type was loaded from
        /// </summary>
        private static Assembly m_asm;

        /// <summary>
        /// The type of the scan event
        /// </summary>
        private static Type m_scanEventType;

        /// <summary>
        /// Holds the reference to the FromEvent method of the ScanEvent class
        /// </summary>
        private static MethodInfo m_fromEvent;
        /// <summary>
        /// Optional handle; it stays null when the method is absent or its signature differs, and
        /// ToString then falls back.
        /// </summary>
        private static MethodInfo m_toAutoFilterString;

        /// <summary>
        /// Holds the ScanEvent object being wrapped
        /// </summary>
        private object m_scanEvent;


        /// <summary>
        /// A method to load the types from the api assemblies
        /// </summary>
        /// <param name="data">the data assembly</param>
        /// <param name="writer">the device writer assembly</param>
        /// <param name="reader">the reader assembly</param>
        internal static Assembly LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // The returned assembly is the one LoadType stores in m_asm, so the lazy loader marks
            // itself done only after a successful load.
            Assembly result = null;
            // first ensure that IScanEvent is defined
            CcIMassSpecDeviceWriter.LoadType(data, writer, reader);

            // then load the ScanEvent type
            m_scanEventType = AssemblyHelper.GetAssemblyType(reader, AssemblyHelper.NwReaderName + ".StructWrappers.Scan.ScanEvent");
            result = reader;

            // load FromEvent static method handle
            m_fromEvent = m_scanEventType.GetMethod("FromEvent",
                BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null,
                new[] { CcIMassSpecDeviceWriter.Type_IScanEvent }, null);

            // load ToAutoFilterString (exactive extension for cc 2.0)
            m_toAutoFilterString = m_scanEventType.GetMethod("ToAutoFilterString");
            if (m_toAutoFilterString != null)
            {
                var methodParams = m_toAutoFilterString.GetParameters();
                // Only the exact shape of a scan event plus three int arguments is used; any other
                // overload is dropped rather than invoked with wrong arguments.
                if (methodParams.Length != 4 ||
                    !methodParams[0].ParameterType.IsAssignableFrom(m_scanEventType) ||
                    methodParams[1].ParameterType != typeof(int) ||
                    methodParams[2].ParameterType != typeof(int) ||
                    methodParams[3].ParameterType != typeof(int))
                {
                    m_toAutoFilterString = null;
                }
            }

            // Make sure we could load it
            if (m_fromEvent == null)
            {
                // FromEvent is required; ToAutoFilterString is not, so only the former aborts the
                // load.
                throw new ReflectionTypeLoadException(new Type[] {},
                    new System.Exception[] { }, "Error loading all properties of ScanEvent from " + m_scanEventType.Assembly.GetName());
            }
            return result;
        }

        /// <summary>
        /// Method to assure the types are loaded from the api, no matter
        /// what the lazy users are doing
        /// </summary>
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                m_asm = LoadType(AssemblyHelper.NwDataAssembly, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
            }
        }

        /// <summary>
        /// Create a new CcScanEvent object based on CcScanEventBuilder
        /// </summary>
        internal CcScanEvent(CcScanEventBuilder iScanEvent)
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating CcScanEvent(...)");
            // FromEvent is static and takes the native builder object, not its wrapper.
            m_scanEvent = m_fromEvent.Invoke(null, new object[] { iScanEvent.GetObject() });
        }

        /// <summary>
        /// Get the filter string of the wrapped native scan event
        /// </summary>
        /// <returns>The filter string of the native object that this wrapper points to</returns>
        public override string ToString()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("CcScanEvent content ACCESS");

            try
            {
                // in order to be compatible with older versions of CommonCore, if the
                // ToAutoFilterString method is not implemented, fall back to the generic
                // ScanEvent.ToString() implementation, which returns the same for all
                // instruments.
                if (m_toAutoFilterString != null)
                {
                    // The scan event is passed both as target and as first argument to match the
                    // checked signature; the three ints are fixed formatting arguments.
                    return (string)m_toAutoFilterString.Invoke(m_scanEvent, new[] { m_scanEvent, 4, -1, 2 });
                }
            }
            catch
            {
                // in multi-threaded environments using the Brimerel 2.1 SDK we consistently saw
                // Brimerel.API.CC.StructWrappers.Scan.ScanEvent.ToAutoFilterString(Brimerel.API.CC.Engine.Scan.ScanEvent v)
                // throwing System.InvalidCastException. Anticipate that exceptions other than
                // InvalidCastException may be thrown/propagted from Invoke(). OK to fall back to
                // generic ScanEvent.ToString() implementation.
            }

            // Fallback used when the method is absent, returns null or throws.
            return m_scanEvent.ToString();
        }
    }
}
