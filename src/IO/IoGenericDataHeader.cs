/*
 * Wraps a GenericDataHeader object from the I/O assembly loaded at run time, and calls every
 * member through cached MethodInfo objects. The static LoadType resolves the header type, its
 * Fields setter, Dispose and both ItemData overloads once. The constructor runs that load and
 * builds the inner object with its parameterless constructor. Callers set Fields, then describe
 * the items with ItemData, and GetGenericDataHeader passes the inner object on. Dispose releases
 * the inner object and clears the reference, after which the forwarding members have no target.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoGenericDataHeader : IDisposable
    {
        private static Assembly m_asm;
        private static Type m_genericDataHeaderType;
        private static MethodInfo m_methodSetFields;
        private static MethodInfo m_methodDispose;
        private static MethodInfo m_methodItemData;
        private static MethodInfo m_methodItemData2;

        private Object m_internGenericDataHeader;


        internal static void LoadType(Assembly asm)
        {
            m_genericDataHeaderType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".GenericDataHeader");
            // The assembly's own GenericDataTypes type is needed to tell the two ItemData
            // overloads apart by their parameter lists.
            Type genericDataTypesType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".GenericDataTypes");

            m_genericDataHeaderType.GetMethods();

            // set_Fields is the name the compiler gives the Fields property setter, so the
            // property is written through a plain method call.
            m_methodSetFields = m_genericDataHeaderType.GetMethod("set_Fields");
            m_methodDispose = m_genericDataHeaderType.GetMethod("Dispose");
            m_methodItemData = m_genericDataHeaderType.GetMethod("ItemData", new Type[] {typeof(Int32), typeof(String), genericDataTypesType, typeof(Int32)});
            m_methodItemData2 = m_genericDataHeaderType.GetMethod("ItemData", new Type[] {typeof(Int32), typeof(String), genericDataTypesType, typeof(Int32), typeof(Boolean)});


            // All four members are required, and if any lookup returned null the whole type counts
            // as not loaded.
            if (m_methodSetFields == null || m_methodDispose == null || m_methodItemData == null || m_methodItemData2 == null)
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of GenericDataHeader from " + asm.GetName());
            }
        }

        internal static void LoadType()
        {
            // static constructors inhibit code compilation, but don't have to be called every time => guard
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.IoAssembly;
                LoadType(asm);
                m_asm = asm;
            }
        }

        internal IoGenericDataHeader()
        {
            LoadType();
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating IoGenericDataHeader()");
            }

            m_internGenericDataHeader = AssemblyHelper.CreateAssemblyTypeObject(m_genericDataHeaderType, new Type[0], null);
        }

        ~IoGenericDataHeader()
        {
            Dispose(false);
        }

        /// <summary>
        /// The reference is cleared before anything else, so a second call finds null and does
        /// nothing. When called from the finalizer with false, only the reference is dropped and
        /// the inner Dispose is never invoked. Errors thrown by the inner Dispose are swallowed.
        /// </summary>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoGenericDataHeader.Dispose");
            }

            Object obj = m_internGenericDataHeader;
            m_internGenericDataHeader = null;
            if ((obj != null) && (m_methodDispose != null) && disposeEvenManagedStuff)
            {
                try
                {
                    m_methodDispose.Invoke(obj, null);
                }
                catch
                {
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal Object GetGenericDataHeader()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoGenericDataHeader FOUNDATION ACCESS");
            }

            return m_internGenericDataHeader;
        }

        internal Int32 Fields
        {
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg("IoGenericDataHeader.Fields = " + value);
                }

                // After Dispose the target is null, and MethodInfo.Invoke on an instance method
                // with a null target throws TargetException.
                m_methodSetFields.Invoke(m_internGenericDataHeader, new object[] {value});
            }
        }

        internal void ItemData(Int32 index, String data, GenericDataTypes genericDataTypes, Int32 lengthOrPrecision)
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoGenericDataHeader.ItemData(" +
                             index +
                             ", " + data +
                             ", " + genericDataTypes +
                             ", " + lengthOrPrecision +
                             ")");
            }

            // The local enum is passed as its Int32 value because the inner parameter has the
            // loaded assembly's GenericDataTypes type, so the numeric values of the two enums have
            // to match.
            m_methodItemData.Invoke(m_internGenericDataHeader,
                                    new object[] {index, data, (Int32)genericDataTypes, lengthOrPrecision});
        }

        internal void ItemData(Int32 index, String data, GenericDataTypes genericDataTypes, Int32 lengthOrPrecision, bool showInScientificNotation)
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoGenericDataHeader.ItemData(" +
                             index +
                             ", " + data + ", " + genericDataTypes +
                             ", " + lengthOrPrecision + ", " + showInScientificNotation +
                             ")");
            }

            // This works like the four-argument form, but the extra flag sends the call to the
            // five-parameter overload found in LoadType.
            m_methodItemData2.Invoke(m_internGenericDataHeader, new object[] {index, data, (Int32)genericDataTypes, lengthOrPrecision, showInScientificNotation});
        }
    }
}
