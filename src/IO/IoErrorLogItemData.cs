/*
 * Wraps an ErrorLogItemData object from the I/O assembly picked at run time, and reaches it only
 * through reflection. The static LoadType resolves the type and caches it. Each constructor call
 * runs that guarded load first, then builds the inner object from a time and a message. GetObject
 * passes that inner object on to callers.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoErrorLogItemData
    {
        private static Assembly m_asm;
        private static Type m_itemDataType;

        private Object m_itemData;

        /// <summary>
        /// Resolves the type by name in the given assembly but leaves m_asm untouched, so a later
        /// parameterless LoadType still resolves it again from AssemblyHelper.IoAssembly.
        /// </summary>
        internal static void LoadType(Assembly asm)
        {
            m_itemDataType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ErrorLogItemData");

            m_itemDataType.GetMethods();

            if (m_itemDataType == null)
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of ErrorLogItemData from " + asm.GetName());
            }
        }

        internal static void LoadType()
        {
            // static constructors will inhibit code compilation, but don't have to be called every time => guard
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.IoAssembly;
                LoadType(asm);
                // This is set only after LoadType(asm) has returned, so a load that throws leaves
                // m_asm null and the next call tries again.
                m_asm = asm;
            }
        }

        internal IoErrorLogItemData(double time, string message)
        {
            LoadType();
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating IoErrorLogItemData(" + time + ", \"" + message + "\")");
            }

            m_itemData = AssemblyHelper.CreateAssemblyTypeObject(m_itemDataType, new Type[] {typeof(Double), typeof(String)}, new Object[] {time, message});
        }


        public Object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoErrorLogItemData FOUNDATION ACCESS");
            }

            return m_itemData;
        }
    }
}
