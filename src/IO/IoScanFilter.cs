/*
 * Wraps a ScanFilter object from the I/O library and reaches it only through reflection. The first
 * constructor call resolves the library type, its ToString method and its ScanEventToFilter method
 * into static fields that all instances share. Each instance then creates and holds its own
 * library object. Callers pass scan events as IoScanEvent wrappers, and the wrapped objects go to
 * the library's ScanEventToFilter.
 */
using System;
using System.Reflection;

// ReSharper disable CheckNamespace
namespace Brimerel.Prometheus.IoWrapper.IO
// ReSharper restore CheckNamespace
{
    internal class IoScanFilter
    {
        /// <summary>
        /// Set only after LoadType(Assembly) returns without throwing, so a failed load is retried
        /// on the next construction.
        /// </summary>
        private static Assembly m_asm = null;
        private static Type m_scanFilterType = null;
        private static MethodInfo m_methodToString = null;
        private static MethodInfo m_methodScanEventToFilter = null;

        private object m_scanFilter = null;


        internal static void LoadType(Assembly asm)
        {
            m_scanFilterType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ScanFilter");
            Type scanEventType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ScanEvent");
            m_scanFilterType.GetMethods();
            m_methodToString = m_scanFilterType.GetMethod("ToString", new Type[] { });
            // The ScanEvent type is needed to pick the overload that takes exactly one ScanEvent;
            // if there is none, the lookup gives null and the check below throws.
            m_methodScanEventToFilter = m_scanFilterType.GetMethod("ScanEventToFilter", new Type[] { scanEventType });

            if (m_methodToString == null || m_methodScanEventToFilter == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new Type[] { }, new Exception[] { },
                    "Error loading all properties of ScanFilter from " + asm.GetName());
            }
        }


        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly foundationAssembly = AssemblyHelper.IoAssembly;
                LoadType(foundationAssembly);
                m_asm = foundationAssembly;
            }
        }


        internal IoScanFilter()
        {
            LoadType();
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating ScanFilter()");
            }
            m_scanFilter = AssemblyHelper.CreateAssemblyTypeObject(m_scanFilterType, new Type[] { }, new object[] { });
        }

        public override string ToString()
        {
            string s = (string)m_methodToString.Invoke(m_scanFilter, new object[] { });
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(String.Format("ScanFilter.ToString() -> {0}", s));
            }
            return s;
        }

        internal object GetScanFilter()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("ScanFilter FOUNDATION ACCESS");
            }
            return m_scanFilter;
        }
        /// <summary>
        /// Casts the argument to IoScanEvent, so any other IwScanEventBuilder implementation throws
        /// InvalidCastException; the library receives the wrapped event object, and its boolean
        /// result is returned unchanged.
        /// </summary>
        internal bool ScanEventToFilter(IwScanEventBuilder scanEvent)
        {
            IoScanEvent ioScanEvent = (IoScanEvent)scanEvent;
            bool result = (bool)m_methodScanEventToFilter.Invoke(m_scanFilter, new object[] {ioScanEvent.GetObject()});
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(String.Format("ScanFilter.ScanEventToFilter(scanEvent) -> {0}", result));
            }
            return result;
        }
    }
}
