/*
 * Creates a MassSpecRunHeaderInfo object from the data assembly and exposes its two comment
 * strings, expected run time, mass resolution and precision as typed properties. LoadType loads
 * the mass-spec device-writer wrapper first, because its Type_IMassSpecRunHeaderInfo is needed for
 * the interface check. It then resolves the constructor and each property by name and exact type.
 * Every accessor reads or writes the underlying object through a cached PropertyInfo, boxing and
 * unboxing the values and logging them when collecting. GetObject returns that underlying object
 * for passing to the data assembly.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    class CcMassSpecRunHeaderInfo : IwMassSpecRunHeaderInfo
    {
        /// <summary>
        /// Set after the first default load succeeds; while it is non-null, the parameterless
        /// LoadType does nothing.
        /// </summary>
        private static Assembly m_asm;

        static Type m_massSpecRunHeaderInfoType;
        static ConstructorInfo m_ctor;
        static PropertyInfo m_comment1;
        static PropertyInfo m_comment2;
        static PropertyInfo m_expectedRunTime;
        static PropertyInfo m_massResolution;
        static PropertyInfo m_precision;

        /// <summary>
        /// Runs in full on every call and replaces the static handles shared by all instances.
        /// </summary>
        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Must come first, because Type_IMassSpecRunHeaderInfo, which is read in the check
            // below, is set by it.
            CcIMassSpecDeviceWriter.LoadType(data, writer, reader);

            m_massSpecRunHeaderInfoType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.MassSpecRunHeaderInfo");
            m_massSpecRunHeaderInfoType.GetMethods();
            m_massSpecRunHeaderInfoType.GetProperties();

            m_ctor = m_massSpecRunHeaderInfoType.GetConstructor(new Type[0]);
            // Exact types matter: a Precision property of type long instead of int, for example,
            // is not found, and LoadType then throws below.
            m_comment1 = m_massSpecRunHeaderInfoType.GetProperty("Comment1", typeof(string));
            m_comment2 = m_massSpecRunHeaderInfoType.GetProperty("Comment2", typeof(string));
            m_expectedRunTime = m_massSpecRunHeaderInfoType.GetProperty("ExpectedRunTime", typeof(double));
            m_massResolution = m_massSpecRunHeaderInfoType.GetProperty("MassResolution", typeof(double));
            m_precision = m_massSpecRunHeaderInfoType.GetProperty("Precision", typeof(int));

            // Any missing member aborts the load, so the accessors never reach a null handle.
            if (m_ctor == null || m_comment1 == null || m_comment2 == null || m_expectedRunTime == null || m_massResolution == null || m_precision == null)
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of MassSpecRunHeaderInfo from " + data.GetName());
            // Ensures the created object can be passed where the data assembly expects
            // IMassSpecRunHeaderInfo.
            if (!CcIMassSpecDeviceWriter.Type_IMassSpecRunHeaderInfo.IsAssignableFrom(m_massSpecRunHeaderInfoType))
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], m_massSpecRunHeaderInfoType.FullName + " doesn't implement " + CcIMassSpecDeviceWriter.Type_IMassSpecRunHeaderInfo.FullName);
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

        /// <summary>
        /// Underlying object created by the constructor; every accessor reads from and writes to
        /// it.
        /// </summary>
        object m_massSpecRunHeaderInfo;

        internal CcMassSpecRunHeaderInfo()
        {
            LoadType();

            // Debug Hilfe: Aufruf von Konstruktoren verfolgen
            if (DebugMsg.Collecting)
                DebugMsg.Msg("Creating CcMassSpecRunHeaderInfo()");

            // Each wrapper gets its own fresh underlying object with that type's default values.
            m_massSpecRunHeaderInfo = m_ctor.Invoke(null);
        }

        #region IwMassSpecRunHeaderInfo Members

        public string Comment1
        {
            get
            {
                // A null string on the underlying object is returned as null.
                string value = (string)m_comment1.GetValue(m_massSpecRunHeaderInfo, null);

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.Comment1 -> {0}", value));

                return value;
            }
            set
            {
                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.Comment1 = {0}", value));
                
                m_comment1.SetValue(m_massSpecRunHeaderInfo, value, null);
            }
        }

        public string Comment2
        {
            get
            {
                string value = (string)m_comment2.GetValue(m_massSpecRunHeaderInfo, null);

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.Comment2 -> {0}", value));

                return value;
            }
            set
            {
                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.Comment2 = {0}", value));

                m_comment2.SetValue(m_massSpecRunHeaderInfo, value, null);
            }
        }

        public double ExpectedRunTime
        {
            get
            {
                // Unboxes the double, which works because the lookup required the property to be
                // exactly double.
                double value = (double)m_expectedRunTime.GetValue(m_massSpecRunHeaderInfo, null);

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.ExpectedRunTime -> {0}", value));

                return value;
            }
            set
            {
                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.ExpectedRunTime = {0}", value));
                
                // The value is boxed for SetValue and is not range-checked here.
                m_expectedRunTime.SetValue(m_massSpecRunHeaderInfo, value, null);
            }
        }

        public double MassResolution
        {
            get
            {
                double value = (double)m_massResolution.GetValue(m_massSpecRunHeaderInfo, null);

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.MassResolution -> {0}", value));

                return value;
            }
            set
            {
                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.MassResolution = {0}", value));

                m_massResolution.SetValue(m_massSpecRunHeaderInfo, value, null);
            }
        }

        public int Precision
        {
            get
            {
                // Unboxes to int, matching the exact int type that LoadType looked up.
                int value = (int)m_precision.GetValue(m_massSpecRunHeaderInfo, null);

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.Precision -> {0}", value));

                return value;
            }
            set
            {
                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcMassSpecRunHeaderInfo.Precision = {0}", value));

                m_precision.SetValue(m_massSpecRunHeaderInfo, value, null);
            }
        }

        #endregion

        /// <summary>
        /// Returns the reference held in the field, so the data assembly sees later setter changes
        /// on this wrapper.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
                DebugMsg.Msg("CcMassSpecRunHeaderInfo content ACCESS");

            return m_massSpecRunHeaderInfo;
        }

    }
}
