namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Wraps a native FileHeader whose string properties are reached by reflection; the handles are
    /// static and loaded once.
    /// </summary>
    internal class CcFileHeader : IwFileHeader
    {
        /// <summary>
        /// The assembly the type was loaded from
        /// </summary>
        private static System.Reflection.Assembly m_asm;

        /// <summary>
        /// The type of the file header
        /// </summary>
        private static System.Type m_fileHeaderType;

        /// <summary>
        /// The constructor handle. Used to create a object of this type
        /// when it's not created by the api.
        /// </summary>
        private static System.Reflection.ConstructorInfo m_ctor;

        /// <summary>
        /// Loads the WhoCreatedId get and set method
        /// </summary>
        private static System.Reflection.PropertyInfo m_whoCreatedId;

        /// <summary>
        /// Loads the WhoCreatedLogon get and set method
        /// </summary>
        private static System.Reflection.PropertyInfo m_whoCreatedLogon;

        /// <summary>
        /// Loads the FileDescription get and set method
        /// </summary>
        private static System.Reflection.PropertyInfo m_fileDescription;

        /// <summary>
        /// Holds the FileHeader object being wrapped
        /// </summary>
        private object m_fileHeader;


        /// <summary>
        /// A method to load the types from the api assemblies
        /// </summary>
        /// <param name="data">the data assembly</param>
        /// <param name="writer">the device writer assembly</param>
        /// <param name="reader">the reader assembly</param>
        internal static void LoadType(System.Reflection.Assembly data, System.Reflection.Assembly writer, System.Reflection.Assembly reader)
        {
            // first ensure that IFileHeaderUpdate is defined
            CcIRawFileWriter.LoadType(data, writer, reader);

            // then load the FileHeader type
            m_fileHeaderType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.FileHeader");

            // try to load all methods and properties in order to show up errors asap
            m_fileHeaderType.GetMethods();
            // Listing members early surfaces assembly load problems here rather than at first use.
            m_fileHeaderType.GetProperties();

            // load constructors
            m_ctor = m_fileHeaderType.GetConstructor(new System.Type[] { });

            // All three properties must be string-typed; any other type makes the lookup return
            // null and the load fail.
            m_whoCreatedId = m_fileHeaderType.GetProperty("WhoCreatedId", typeof(string));
            m_whoCreatedLogon = m_fileHeaderType.GetProperty("WhoCreatedLogon", typeof(string));
            m_fileDescription = m_fileHeaderType.GetProperty("FileDescription", typeof(string));

            // A parameterless constructor is required because the wrapper creates the header
            // itself.
            if (m_ctor == null ||
                m_whoCreatedId == null ||
                m_whoCreatedLogon == null ||
                m_fileDescription == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[] {},
                    new System.Exception[] { }, "Error loading all properties of FileHeader from " + data.GetName());
            }

            // test type conformance
            if (!CcIRawFileWriter.Type_IFileHeaderUpdate.IsAssignableFrom(m_fileHeaderType))
            {
                // The header has to implement the raw file writer's header update interface, or
                // the writer could not accept it.
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[] {},
                    new System.Exception[] { },
                    m_fileHeaderType.FullName
                    + " doesn't implement " + CcIRawFileWriter.Type_IFileHeaderUpdate.FullName);
            }

        }

        /// <summary>
        /// Method to assure the types are loaded from the api, no matter
        /// what the lazy users are doing
        /// </summary>
        internal static void LoadType()
        {
            // m_asm is assigned only after a successful load, so a failed load is retried on the
            // next call.
            if (m_asm == null)
            {
                var asmData = AssemblyHelper.NwDataAssembly;
                CcFileHeader.LoadType(asmData, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
                m_asm = asmData;
            }
        }

        /// <summary>
        /// Create a new CcFileHeader object
        /// </summary>
        internal CcFileHeader()
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating CcFileHeader()");

            // Each wrapper owns exactly one native header, created here.
            m_fileHeader = m_ctor.Invoke(null);
        }

        /// <summary>
        /// Gets or sets the WhoCreatedId property
        /// </summary>
        public string WhoCreatedId
        {
            get
            {
                string result = (string)m_whoCreatedId.GetValue(m_fileHeader, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcFileHeader.WhoCreatedId -> {0}", result));
                return result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcFileHeader.WhoCreatedId = {0}", value));
                m_whoCreatedId.SetValue(m_fileHeader, value, null);
            }
        }

        /// <summary>
        /// Gets or sets the WhoCreatedLogon property
        /// </summary>
        public string WhoCreatedLogon
        {
            get
            {
                string result = (string)m_whoCreatedLogon.GetValue(m_fileHeader, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcFileHeader.WhoCreatedLogon -> {0}", result));
                return result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcFileHeader.WhoCreatedLogon = {0}", value));
                m_whoCreatedLogon.SetValue(m_fileHeader, value, null);
            }
        }

        /// <summary>
        /// Gets or sets the FileDescription property
        /// </summary>
        public string FileDescription
        {
            get
            {
                string result = (string)m_fileDescription.GetValue(m_fileHeader, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcFileHeader.FileDescription -> {0}", result));
                return result;
            }
            set
            {
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("CcFileHeader.FileDescription = {0}", value));
                m_fileDescription.SetValue(m_fileHeader, value, null);
            }
        }

        /// <summary>
        /// The Native object for the FileHeader
        /// </summary>
        /// <returns>The object that this class wraps up</returns>
        public object GetObject()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("CcFileHeader content ACCESS");
            return m_fileHeader;
        }
    }
}
