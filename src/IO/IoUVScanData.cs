/*
 * Wraps a library UVScanData object so that arrays of doubles can be written to it through
 * reflection. The type and its WriteData(double[]) overload are resolved once into static fields
 * on first construction, and each instance creates its own library object.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoUVScanData
    {
        private static Type m_uvScanDataType = null;
        private static Assembly m_asm = null;
        private static MethodInfo m_methodWriteDataArray = null;
        private object m_uvScanDataObject = null;

        internal IoUVScanData()
        {
            LoadType();
            // The object is created only when the type resolved; otherwise it stays null and
            // WriteData does nothing.
            if (m_uvScanDataType != null)
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("Creating IoUVScanData()"));
                }
                m_uvScanDataObject = AssemblyHelper.CreateAssemblyTypeObject(m_uvScanDataType, new Type[] {}, new object[] {});
            }
        }

        public object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoUVScanData FOUNDATION ACCESS");
            }
            return m_uvScanDataObject;
        }

        /// <summary>
        /// Hands the caller's array to the library as the single argument, with no length or null
        /// check here.
        /// </summary>
        public void WriteData(double[] data)
        {
            if (m_uvScanDataObject != null)
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg("IoUVScanData.WriteData(data)");
                }
                m_methodWriteDataArray.Invoke(m_uvScanDataObject, new object[] { data });
            }
        }

        internal static void LoadType(Assembly asm)
        {
            m_uvScanDataType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".UVScanData");
            m_uvScanDataType.GetMethods();
            m_methodWriteDataArray = m_uvScanDataType.GetMethod("WriteData", new Type[] { typeof(double[]) });

            // Only WriteData is checked, since it is the sole member this wrapper calls.
            if (m_methodWriteDataArray == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new Type[] { }, new Exception[] { },
                    "Error loading all properties of UVScanData from " + asm.GetName());
            }
        }

        internal static void LoadType()
        {
            // m_asm is set only after a successful load, so a throw from LoadType(Assembly) leads
            // to a retry on the next call.
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.IoAssembly;
                LoadType(asm);
                m_asm = asm;
            }
        }
    }
}
