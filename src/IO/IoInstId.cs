/*
 * Wraps an instrument identification object whose type is found at run time in the IO assembly, so
 * instrument data can be read and written through IwInstrumentData without a compile-time
 * reference to that type. The static LoadType pair looks up that type once per process and caches
 * every property and method handle, throwing ReflectionTypeLoadException if any handle is missing.
 * The constructor calls LoadType and then creates the inner object through AssemblyHelper. Each
 * property forwards to its cached handle against the inner object and logs the value while
 * DebugMsg is collecting. Dispose drops the inner reference and, when called explicitly, also
 * invokes the inner Dispose; after that GetObject returns null.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    class IoInstId : IDisposable, IwInstrumentData
    {
        /// <summary>
        /// Holds the assembly the handles below were loaded from. It stays null until
        /// LoadType(Assembly) has returned without throwing, so it also serves as the loaded flag
        /// that LoadType() checks.
        /// </summary>
        private static Assembly m_asm = null;
        /// <summary>
        /// Run-time type of the inner object, shared by all instances like the handles that follow.
        /// </summary>
        private static Type m_instIdType = null;
        #region Informations on access to parameters in IO.IoInstId
        private static MethodInfo m_methodDispose = null;
        private static MethodInfo m_methodSetChannelLabel = null;
        private static MethodInfo m_methodChannelLabel = null;
        private static PropertyInfo m_absorbanceUnits = null;
        private static PropertyInfo m_instModel = null;
        private static PropertyInfo m_instName = null;
        private static PropertyInfo m_instSerialNumber = null;
        private static PropertyInfo m_softwareRev = null;
        private static PropertyInfo m_hardwareRev = null;
        private static PropertyInfo m_flags = null;
        private static PropertyInfo m_xAxis = null;
        private static PropertyInfo m_yAxis = null;
        private static PropertyInfo m_channelLabels = null;
        private static PropertyInfo m_isValid = null;
        #endregion Informations on access to parameters in IO.IoInstId

        /// <summary>
        /// Resolves the inner type and its members by exact name and signature. GetProperty with a
        /// return type only matches a property of that type, so a type mismatch leaves the handle
        /// null and ends in the exception below.
        /// </summary>
        internal static void LoadType(Assembly asm)
        {
            m_instIdType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".InstID");
            // AbsorbanceUnits is declared with this loaded type rather than int, so this type must
            // be the expected return type in the lookup.
            Type t_absorbanceUnitType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".AbsorbanceUnit");
            m_instIdType.GetMethods();
            m_instIdType.GetProperties();
            m_methodDispose = m_instIdType.GetMethod("Dispose");
            // SetChannelLabel takes the label first and the index second, and the ChannelLabels
            // setter passes its arguments in that order.
            m_methodSetChannelLabel = m_instIdType.GetMethod("SetChannelLabel", new Type[] { typeof(string), typeof(int) });
            m_methodChannelLabel = m_instIdType.GetMethod("ChannelLabel", new Type[] { typeof(int) });
            m_absorbanceUnits = m_instIdType.GetProperty("AbsorbanceUnits", t_absorbanceUnitType);
            m_instModel = m_instIdType.GetProperty("InstModel", typeof(string));
            m_instName = m_instIdType.GetProperty("InstName", typeof(string));
            m_instSerialNumber = m_instIdType.GetProperty("InstSerialNumber", typeof(string));
            m_softwareRev = m_instIdType.GetProperty("SoftwareRev", typeof(string));
            m_hardwareRev = m_instIdType.GetProperty("HardwareRev", typeof(string));
            m_flags = m_instIdType.GetProperty("Flags", typeof(string));
            m_xAxis = m_instIdType.GetProperty("Xaxis", typeof(string));
            m_yAxis = m_instIdType.GetProperty("Yaxis", typeof(string));
            m_channelLabels = m_instIdType.GetProperty("ChannelLabels", typeof(int));
            m_isValid = m_instIdType.GetProperty("IsValid", typeof(bool));

            // If any of the fourteen handles is missing, the load fails. m_asm is then left null,
            // so the next LoadType() call repeats the whole lookup.
            if ((m_methodDispose == null)
             || (m_methodSetChannelLabel == null)
             || (m_methodChannelLabel == null)
             || (m_absorbanceUnits == null)
             || (m_instModel == null)
             || (m_instName == null)
             || (m_instSerialNumber == null)
             || (m_softwareRev == null)
             || (m_hardwareRev == null)
             || (m_flags == null)
             || (m_xAxis == null)
             || (m_yAxis == null)
             || (m_channelLabels == null)
             || (m_isValid == null))
            {
                throw new ReflectionTypeLoadException(new Type[] { }, new Exception[] { }, "Error loading all properties of InstID from " + asm.GetName());
            }
        }
        /// <summary>
        /// Loads from AssemblyHelper.IoAssembly only until one call succeeds. m_asm is assigned
        /// only after LoadType(Assembly) returns, so a throw there leaves the class marked as
        /// unloaded rather than half-loaded.
        /// </summary>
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
        /// <summary>
        /// LoadType must run first because creating the object needs m_instIdType. The empty type
        /// array selects the parameterless constructor.
        /// </summary>
        internal IoInstId()
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating IoInstId()");
            m_instId = AssemblyHelper.CreateAssemblyTypeObject(m_instIdType, new Type[] { }, null);

        }   // IoInstId()
        #endregion Constructors

        #region Destructor
        /// <summary>
        /// The finalizer passes false, so it only clears the inner reference and never calls the
        /// inner Dispose.
        /// </summary>
        ~IoInstId()
        {
            Dispose(false);
        }
        #endregion Destructor
        
        #region Data (Wrapper object for IO object IoInstId)
        /// <summary>
        /// The inner IO object that every property reads and writes; it is null after Dispose.
        /// </summary>
        private object m_instId = null;
        #endregion Data

        #region Dispose
        /// <summary>
        /// Swaps the inner reference to null first, so a second call, or the finalizer after an
        /// explicit Dispose, finds nothing left to dispose. The inner Dispose is invoked only when
        /// disposeEvenManagedStuff is true, and any exception it throws is swallowed.
        /// </summary>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("IoInstId.Dispose");

            object t_instId = m_instId;
            m_instId = null;

            if (t_instId != null)
                if (m_methodDispose != null)
                    if (disposeEvenManagedStuff)
                    {
                        try
                        {
                            m_methodDispose.Invoke(t_instId, null);
                        }
                        catch { }
                    }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // After Dispose(true) the finalizer would only repeat the null-out, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
        #endregion Dispose

        #region IwInstrumentData properties
        public DataUnits Units
        {
            get
            {
                // The inner value is unboxed to int and then cast to DataUnits, so the mapping is
                // by number. DataUnits must use the same numeric values as the loaded
                // AbsorbanceUnit type.
                DataUnits t_result = (DataUnits)(int)m_absorbanceUnits.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.AbsorbanceUnits -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.AbsorbanceUnits = {0}", value));

                // The setter likewise hands over the numeric value of the DataUnits member, not
                // its name.
                m_absorbanceUnits.SetValue(m_instId, (int)value, null);
            }
        }

        /// <summary>
        /// These string properties pass values straight through; null is neither replaced nor
        /// rejected here.
        /// </summary>
        public string Model
        {
            get
            {
                string t_result = (string)m_instModel.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.Model -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.InstModel = {0}", value));

                m_instModel.SetValue(m_instId, value, null);
            }
        }

        public string Name
        {
            get
            {
                string t_result = (string)m_instName.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.InstName -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.InstName = {0}", value));

                m_instName.SetValue(m_instId, value, null);
            }
        }

        public string SerialNumber
        {
            get
            {
                string t_result = (string)m_instSerialNumber.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.InstSerialNumber -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.InstSerialNumber = {0}", value));

                m_instSerialNumber.SetValue(m_instId, value, null);
            }
        }

        public string SoftwareVersion
        {
            get
            {
                string t_result = (string)m_softwareRev.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.SoftwareRev -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.SoftwareRev = {0}", value));

                m_softwareRev.SetValue(m_instId, value, null);
            }
        }

        public string HardwareVersion
        {
            get
            {
                string t_result = (string)m_hardwareRev.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.HardwareRev -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.HardwareRev = {0}", value));

                m_hardwareRev.SetValue(m_instId, value, null);
            }
        }

        public string Flags
        {
            get
            {
                string t_result = (string)m_flags.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.Flags -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.Flags = {0}", value));

                m_flags.SetValue(m_instId, value, null);
            }
        }

        public string AxisLabelX
        {
            get
            {
                string t_result = (string)m_xAxis.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.Xaxis -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.Xaxis = {0}", value));

                m_xAxis.SetValue(m_instId, value, null);
            }
        }

        public string AxisLabelY
        {
            get
            {
                string t_result = (string)m_yAxis.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.Yaxis -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.Yaxis = {0}", value));

                m_yAxis.SetValue(m_instId, value, null);
            }
        }

        public string[] ChannelLabels
        {
            get
            {
                // The inner ChannelLabels property holds only the number of labels, and each text
                // is fetched separately by index through ChannelLabel. For a count of 3, the loop
                // calls ChannelLabel(0), (1) and (2) and returns an array of three strings.
                int t_c = (int)m_channelLabels.GetValue(m_instId, null);

                string[] t_labels = new string[t_c];
                for (int t_i = 0; t_i < t_c; t_i++)
                {
                    t_labels[t_i] = (string)m_methodChannelLabel.Invoke(m_instId, new object[] { t_i });
                }

                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.ChannelLabels -> {0}", "{" + string.Join(",", t_labels) + "}"));

                return t_labels;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    if (value == null)
                        DebugMsg.Msg("CcInstrumentData.ChannelLabels = null");
                    else
                        DebugMsg.Msg(string.Format("IoInstId.ChannelLabels = {0}", "{" + string.Join(",", value) + "}"));
                }

                // A null array is written as a count of zero with no labels. The count is written
                // before any label, then each label is stored at its own index. For example,
                // {"A","B"} sets the count to 2, then calls SetChannelLabel("A", 0) and
                // SetChannelLabel("B", 1).
                int t_c = (value == null) ? 0 : value.Length;
                m_channelLabels.SetValue(m_instId, t_c, null);

                for (int t_i = 0; t_i < t_c; t_i++)
                {
                    m_methodSetChannelLabel.Invoke(m_instId, new object[] { value[t_i], t_i });
                }
            }
        }

        public bool IsValid
        {
            get
            {
                bool t_result = (bool)m_isValid.GetValue(m_instId, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.IsValid -> {0}", t_result));

                return t_result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoInstId.IsValid = {0}", value));

                m_isValid.SetValue(m_instId, value, null);
            }
        }
        #endregion IwInstrumentData properties

        #region IwMemberAccess
        /// <summary>
        /// Returns the inner IO object itself, which other wrappers do when an IO method needs the
        /// object as an argument. It is null once the wrapper has been disposed.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("IoInstId FOUNDATION ACCESS");

            return m_instId;
        }
        #endregion IwMemberAccess

    }   // class IoInstId
}   // namespace Brimerel.Prometheus.IoWrapper.IO
