/*
 * Creates a MassSpecGenericHeaders object from the data assembly through its parameterless
 * constructor and exposes its three header-item arrays as IwHeaderItem arrays. LoadType first
 * loads the two device-writer wrappers, because the property lookups and the interface check read
 * the IHeaderItem and IMassSpecGenericHeaders types that those wrappers publish. Getters turn each
 * element of the runtime array into a new CcHeaderItem. Setters go the other way, unwrapping each
 * item with GetObject into an array of the runtime element type. GetObject hands the underlying
 * object to other wrappers that pass it on to the data assembly.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    class CcMassSpecGenericHeaders : IwMassSpecGenericHeaders
    {
        /// <summary>
        /// Set after the first default load succeeds; it guards only the parameterless LoadType.
        /// </summary>
        private static Assembly m_asm;

        static Type m_massSpecGenericHeadersType;
        static ConstructorInfo m_ctor;
        static PropertyInfo m_tuneHeader;
        static PropertyInfo m_trailerExtraHeader;
        static PropertyInfo m_statusLogHeader;

        /// <summary>
        /// Unlike the parameterless overload, this runs every time it is called and overwrites the
        /// static handles.
        /// </summary>
        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Both calls must come first, because the Type_IHeaderItem and
            // Type_IMassSpecGenericHeaders values used below are set by them.
            CcIAnalogDeviceWriter.LoadType(data, writer, reader);
            CcIMassSpecDeviceWriter.LoadType(data, writer, reader);

            m_massSpecGenericHeadersType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.MassSpecGenericHeaders");
            m_massSpecGenericHeadersType.GetMethods();
            m_massSpecGenericHeadersType.GetProperties();

            m_ctor = m_massSpecGenericHeadersType.GetConstructor(new Type[0]);
            // Each header property is matched by name and by the exact type array-of-IHeaderItem;
            // a property with another element type is not found and LoadType throws below.
            m_tuneHeader = m_massSpecGenericHeadersType.GetProperty("TuneHeader", CcIAnalogDeviceWriter.Type_IHeaderItem.MakeArrayType());
            m_trailerExtraHeader = m_massSpecGenericHeadersType.GetProperty("TrailerExtraHeader", CcIAnalogDeviceWriter.Type_IHeaderItem.MakeArrayType());
            m_statusLogHeader = m_massSpecGenericHeadersType.GetProperty("StatusLogHeader", CcIAnalogDeviceWriter.Type_IHeaderItem.MakeArrayType());

            // A missing constructor or property stops the load here instead of failing later on a
            // null handle.
            if (m_ctor == null || m_tuneHeader == null || m_trailerExtraHeader == null || m_statusLogHeader == null)
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of MassSpecGenericHeaders from " + data.GetName());
            // Ensures the created object can be passed where the data assembly expects
            // IMassSpecGenericHeaders.
            if (!CcIMassSpecDeviceWriter.Type_IMassSpecGenericHeaders.IsAssignableFrom(m_massSpecGenericHeadersType))
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], m_massSpecGenericHeadersType.FullName + " doesn't implement " + CcIMassSpecDeviceWriter.Type_IMassSpecGenericHeaders.FullName);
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

        object m_massSpecGenericHeaders;

        internal CcMassSpecGenericHeaders()
        {
            LoadType();

            // Debug Hilfe: Aufruf von Konstruktoren verfolgen
            if (DebugMsg.Collecting)
                DebugMsg.Msg("Creating CcMassSpecGenericHeaders()");

            // Each wrapper creates and owns its own underlying object; instances share only the
            // static handles.
            m_massSpecGenericHeaders = m_ctor.Invoke(null);
        }

        #region IwMassSpecGenericHeaders Members

        public IwHeaderItem[] TuneHeader
        {
            get
            {
                // A null array stays null. Otherwise each element is wrapped in a fresh
                // CcHeaderItem, so two reads return different wrapper arrays over the same
                // underlying items.
                Array a = (Array)m_tuneHeader.GetValue(m_massSpecGenericHeaders, null);
                IwHeaderItem[] value = null;
                string s_value = "null";
                if (a != null)
                {
                    value = new IwHeaderItem[a.Length];
                    for (int i = 0; i < a.Length; i++)
                        value[i] = new CcHeaderItem(a.GetValue(i));
                }

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecGenericHeaders.TuneHeader -> {0}", s_value));

                return value;
            }
            set
            {
                Array a = null;
                string s_value = "null";
                if (value != null)
                {
                    // The array must have the runtime IHeaderItem element type, because an
                    // IwHeaderItem array could not be assigned to the property. For 3 items this
                    // builds a 3-element array in the same order and logs "3 items". Every element
                    // must be non-null, since GetObject is called on each.
                    a = Array.CreateInstance(CcIAnalogDeviceWriter.Type_IHeaderItem, value.Length);
                    for (int i = 0; i < value.Length; i++)
                        a.SetValue(value[i].GetObject(), i);
                    s_value = string.Format("{0} items", value.Length);
                }

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecGenericHeaders.TuneHeader = {0}", s_value));

                // A null value is passed through and sets the property to null.
                m_tuneHeader.SetValue(m_massSpecGenericHeaders, a, null);
            }
        }

        public IwHeaderItem[] TrailerExtraHeader
        {
            get
            {
                // Converted in the same way as the TuneHeader getter; a null array comes back as
                // null.
                Array a = (Array)m_trailerExtraHeader.GetValue(m_massSpecGenericHeaders, null);
                IwHeaderItem[] value = null;
                string s_value = "null";
                if (a != null)
                {
                    value = new IwHeaderItem[a.Length];
                    for (int i = 0; i < a.Length; i++)
                        value[i] = new CcHeaderItem(a.GetValue(i));
                }

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecGenericHeaders.TuneHeader -> {0}", s_value));

                return value;
            }
            set
            {
                Array a = null;
                string s_value = "null";
                if (value != null)
                {
                    // Built like the TuneHeader setter, with the same element type and the same
                    // non-null rule for items.
                    a = Array.CreateInstance(CcIAnalogDeviceWriter.Type_IHeaderItem, value.Length);
                    for (int i = 0; i < value.Length; i++)
                        a.SetValue(value[i].GetObject(), i);
                    s_value = string.Format("{0} items", value.Length);
                }

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecGenericHeaders.TrailerExtraHeader = {0}", s_value));

                m_trailerExtraHeader.SetValue(m_massSpecGenericHeaders, a, null);
            }
        }

        public IwHeaderItem[] StatusLogHeader
        {
            get
            {
                // Converted in the same way as the TuneHeader getter.
                Array a = (Array)m_statusLogHeader.GetValue(m_massSpecGenericHeaders, null);
                IwHeaderItem[] value = null;
                string s_value = "null";
                if (a != null)
                {
                    value = new IwHeaderItem[a.Length];
                    for (int i = 0; i < a.Length; i++)
                        value[i] = new CcHeaderItem(a.GetValue(i));
                }

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecGenericHeaders.TuneHeader -> {0}", s_value));

                return value;
            }
            set
            {
                Array a = null;
                string s_value = "null";
                if (value != null)
                {
                    // Built like the TuneHeader setter; a null value leaves the array null and
                    // clears the property.
                    a = Array.CreateInstance(CcIAnalogDeviceWriter.Type_IHeaderItem, value.Length);
                    for (int i = 0; i < value.Length; i++)
                        a.SetValue(value[i].GetObject(), i);
                    s_value = string.Format("{0} items", value.Length);
                }

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecGenericHeaders.StatusLogHeader = {0}", s_value));

                m_statusLogHeader.SetValue(m_massSpecGenericHeaders, a, null);
            }
        }


        #endregion

        /// <summary>
        /// Returns the reference held in the field, so later setter calls on this wrapper change
        /// the same object the caller received.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
                DebugMsg.Msg("CcMassSpecGenericHeaders content ACCESS");

            return m_massSpecGenericHeaders;
        }

    }
}
