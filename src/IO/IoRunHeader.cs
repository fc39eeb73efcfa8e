/*
 * Wraps a run header object that already exists in the IO layer, exposing two comment strings and
 * the filter mass precision. Each instance is built around an object handed in together with an
 * IoVirtualMs, so this class never creates or disposes the inner header itself. The shared
 * property handles are loaded once per process from the IO assembly. Every setter writes the inner
 * property and then calls back into the IoVirtualMs with this wrapper.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    class IoRunHeader
    {
        private static Type m_runHeaderType = null;
        /// <summary>
        /// Null until LoadType(Assembly) has returned without throwing. LoadType() checks this
        /// field, whereas InnerType checks the type field.
        /// </summary>
        private static Assembly m_asm = null;

        #region Informations on access to parameters in IO.RunHeader
        private static PropertyInfo m_comment1 = null;
        private static PropertyInfo m_comment2 = null;
        private static PropertyInfo m_filterMassPrecision = null;
        #endregion Informations on access to parameters in IO.RunHeader

        internal static void LoadType(Assembly asm)
        {
            m_runHeaderType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".RunHeader");

            m_runHeaderType.GetMethods();
            m_runHeaderType.GetProperties();
            m_comment1 = m_runHeaderType.GetProperty("Comment1", typeof(string));
            m_comment2 = m_runHeaderType.GetProperty("Comment2", typeof(string));
            m_filterMassPrecision = m_runHeaderType.GetProperty("FilterMassPrecision", typeof(int));

            // All three handles must resolve; otherwise the load throws and m_asm stays null, so
            // the next LoadType() call repeats the lookup.
            if ((m_comment1 == null)
             || (m_comment2 == null)
             || (m_filterMassPrecision == null))
            {
                throw new ReflectionTypeLoadException(new Type[] { }, new Exception[] { }, "Error loading all properties of RunHeader from " + asm.GetName());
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

        /// <summary>
        /// Gives other code the loaded run header type, loading it on first access.
        /// </summary>
        internal static Type InnerType
        {
            get
            {
                if (m_runHeaderType == null) { LoadType(); }
                return m_runHeaderType;
            }
        }

        #region Constructors
        /// <summary>
        /// Stores both references exactly as given. LoadType runs first so the property handles
        /// exist before any accessor is used.
        /// </summary>
        internal IoRunHeader(IoVirtualMs vms, object runHeader)
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating IoRunHeader(object)");

            m_vms = vms;
            m_internRunHeader = runHeader;
        }   // IoRunHeader(object)
        #endregion Constructors

        #region Data (Wrapper object for IO object RunHeader)
        private object m_internRunHeader = null;
        private IoVirtualMs m_vms = null;
        #endregion Data

        #region Properties
        internal string Comment1
        {
            get
            {
                string t_result = (string)m_comment1.GetValue(m_internRunHeader, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRunHeader.Comment1 -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRunHeader.Comment1 = {0}", value));

                m_comment1.SetValue(m_internRunHeader, value, null);
                // The callback comes after the write, so SynchronizeRunHeaderObject receives a
                // wrapper whose inner header already holds the new value. The other two setters
                // follow the same order.
                m_vms.SynchronizeRunHeaderObject(this);
            }
        }

        internal string Comment2
        {
            get
            {
                string t_result = (string)m_comment2.GetValue(m_internRunHeader, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRunHeader.Comment2 -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRunHeader.Comment2 = {0}", value));

                m_comment2.SetValue(m_internRunHeader, value, null);
                m_vms.SynchronizeRunHeaderObject(this);
            }
        }

        internal int FilterMassPrecision
        {
            get
            {
                // Getters only read the inner header and do not call back into the IoVirtualMs.
                int t_result = (int)m_filterMassPrecision.GetValue(m_internRunHeader, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRunHeader.FilterMassPrecision -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRunHeader.FilterMassPrecision = {0}", value));

                m_filterMassPrecision.SetValue(m_internRunHeader, value, null);
                m_vms.SynchronizeRunHeaderObject(this);
            }
        }
        #endregion Properties
        #region IwMemberAccess
        /// <summary>
        /// Returns the wrapped header object exactly as it was passed to the constructor.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("IoRunHeader FOUNDATION ACCESS");

            return m_internRunHeader;
        }
        #endregion IwMemberAccess

    }   // class IoRunHeader
}   // namespace Brimerel.Prometheus.IoWrapper.IO
