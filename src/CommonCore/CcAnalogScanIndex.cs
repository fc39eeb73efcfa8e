namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Wraps a native AnalogScanIndex reached only through reflection; the member handles are
    /// static and shared by every instance, so they are set once per process by LoadType.
    /// </summary>
    internal class CcAnalogScanIndex : IwAnalogScanIndex
    {
        /// <summary>
        /// The assembly the type was loaded from
        /// </summary>
        private static System.Reflection.Assembly m_asm;

        /// <summary>
        /// The type of the analog scan index
        /// </summary>
        private static System.Type m_analogScanIndexType;

        /// <summary>
        /// The constructor handle. Used to create a object of this type
        /// when it's not created by the api.
        /// </summary>
        private static System.Reflection.ConstructorInfo m_ctor;

        /// <summary>
        /// Loads the NumberOfChannels get and set method
        /// </summary>
        private static System.Reflection.PropertyInfo m_numberOfChannels;

        /// <summary>
        /// Loads the StartTime get and set method
        /// </summary>
        private static System.Reflection.PropertyInfo m_startTime;

        /// <summary>
        /// Loads the TIC get and set method
        /// </summary>
        private static System.Reflection.PropertyInfo m_tic;

        /// <summary>
        /// Holds the AnalogScanIndex object being wrapped
        /// </summary>
        private object m_analogScanIndex;


        /// <summary>
        /// A method to load the types from the api assemblies
        /// </summary>
        /// <param name="data">the data assembly</param>
        /// <param name="writer">the device writer assembly</param>
        /// <param name="reader">the reader assembly</param>
        internal static void LoadType(System.Reflection.Assembly data, System.Reflection.Assembly writer, System.Reflection.Assembly reader)
        {
            // first ensure that IAnalogScanIndex is defined
            CcIAnalogDeviceWriter.LoadType(data, writer, reader);

            // then load the AnalogScanIndex type
            m_analogScanIndexType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.AnalogScanIndex");

            // try to load all methods and properties in order to show up errors asap
            m_analogScanIndexType.GetMethods();
            m_analogScanIndexType.GetProperties();

            // load constructors
            m_ctor = m_analogScanIndexType.GetConstructor(new System.Type[] { });

            // Each lookup names the property type too, so a property with the right name but
            // another type counts as missing and fails the check below.
            m_numberOfChannels = m_analogScanIndexType.GetProperty("NumberOfChannels", typeof(int));
            m_startTime = m_analogScanIndexType.GetProperty("StartTime", typeof(double));
            m_tic = m_analogScanIndexType.GetProperty("TIC", typeof(double));

            // All handles are checked together after lookup, so a missing member fails at load
            // time rather than on first use.
            if (m_ctor == null ||
                m_numberOfChannels == null ||
                m_startTime == null ||
                m_tic == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[] {},
                    new System.Exception[] { }, "Error loading all properties of AnalogScanIndex from " + data.GetName());
            }

            // test type conformance
            if (!CcIAnalogDeviceWriter.Type_IAnalogScanIndex.IsAssignableFrom(m_analogScanIndexType))
            {
                // The native type must implement the interface the analog writer expects, or its
                // instances could not be handed to that writer.
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[] { },
                    new System.Exception[] { },
                    m_analogScanIndexType.FullName
                    + " doesn't implement " + CcIAnalogDeviceWriter.Type_IAnalogScanIndex.FullName);
            }

        }

        /// <summary>
        /// Method to assure the types are loaded from the api, no matter
        /// what the lazy users are doing
        /// </summary>
        internal static void LoadType()
        {
            // m_asm is set only after the full load succeeds, so a load that throws is tried again
            // on the next call instead of leaving half-set handles marked as done.
            if (m_asm == null)
            {
                var asmData = AssemblyHelper.NwDataAssembly;
                CcAnalogScanIndex.LoadType(asmData, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
                m_asm = asmData;
            }
        }

        /// <summary>
        /// Create a new CcAnalogScanIndex object
        /// </summary>
        internal CcAnalogScanIndex()
        {
            // Loading here lets the wrapper be built before anyone has called LoadCheck.
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating CcAnalogScanIndex()");

            // A null argument list invokes the parameterless constructor found in LoadType.
            m_analogScanIndex = m_ctor.Invoke(null);
        }

        /// <summary>
        /// Gets or sets the NumberOfChannels property
        /// </summary>
        public int NumberOfChannels
        {
            get
            {
                // The unboxing cast assumes the native getter returns an int, which LoadType
                // checked through the property type.
                int result = (int)m_numberOfChannels.GetValue(m_analogScanIndex, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcAnalogScanIndex.NumberOfChannels -> {0}", result));
                return result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcAnalogScanIndex.NumberOfChannels = {0}", value));
                m_numberOfChannels.SetValue(m_analogScanIndex, value, null);
            }
        }

        /// <summary>
        /// Gets or sets the Start Time property
        /// </summary>
        public double StartTime
        {
            get
            {
                double result = (double)m_startTime.GetValue(m_analogScanIndex, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcAnalogScanIndex.StartTime -> {0}", result));
                return result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcAnalogScanIndex.StartTime = {0}", value));
                m_startTime.SetValue(m_analogScanIndex, value, null);
            }
        }

        /// <summary>
        /// Gets or sets the TIC (Total Ion Current) property
        /// </summary>
        public double TIC
        {
            get
            {
                double result = (double)m_tic.GetValue(m_analogScanIndex, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcAnalogScanIndex.TIC -> {0}", result));
                return result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcAnalogScanIndex.TIC = {0}", value));
                m_tic.SetValue(m_analogScanIndex, value, null);
            }
        }

        /// <summary>
        /// The Native object for the analogScanIndex
        /// </summary>
        /// <returns>The object that this class wraps up</returns>
        public object GetObject()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("CcAnalogScanIndex content ACCESS");
            return m_analogScanIndex;
        }
    }
}
