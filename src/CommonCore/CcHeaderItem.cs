namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Wraps a native HeaderItem, either built through its four-argument constructor or adopted
    /// from an existing native object.
    /// </summary>
    internal class CcHeaderItem : IwHeaderItem
    {
        /// <summary>
        /// The assembly the type was loaded from
        /// </summary>
        private static System.Reflection.Assembly m_asm;

        /// <summary>
        /// The type of the header item
        /// </summary>
        private static System.Type m_headerItemType;

        /// <summary>
        /// The constructor handle. Used to create a object of this type
        /// when it's not created by the api.
        /// </summary>
        private static System.Reflection.ConstructorInfo m_ctor;

        /// <summary>
        /// Holds the HeaderItem object being wrapped
        /// </summary>
        private object m_headerItem;


        /// <summary>
        /// A method to load the types from the api assemblies
        /// </summary>
        /// <param name="data">the data assembly</param>
        /// <param name="writer">the device writer assembly</param>
        /// <param name="reader">the reader assembly</param>
        internal static void LoadType(System.Reflection.Assembly data, System.Reflection.Assembly writer, System.Reflection.Assembly reader)
        {
            // first ensure that the writer interface types are defined
            CcIRawFileWriter.LoadType(data, writer, reader);

            // then load the HeaderItem type
            m_headerItemType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.HeaderItem");
            // The native enum type is needed only to match the constructor signature; the caller's
            // value is passed as its int.
            var typeGdt = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.GenericDataTypes");

            // try to load all methods and properties in order to show up errors asap
            m_headerItemType.GetConstructors();
            m_headerItemType.GetMethods();
            m_headerItemType.GetProperties();

            // load constructors
            m_ctor = m_headerItemType.GetConstructor(new[] { typeof(string), typeGdt, typeof(int), typeof(bool) });

            // Only the constructor taking string, data type, int and bool is accepted.
            if (m_ctor == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[] {},
                    new System.Exception[] { }, "Error loading all properties of HeaderItem from " + data.GetName());
            }

            // test type conformance
            if (!CcIAnalogDeviceWriter.Type_IHeaderItem.IsAssignableFrom(m_headerItemType))
            {
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[] {},
                    new System.Exception[] { },
                    m_headerItemType.FullName
                    + " doesn't implement " + CcIAnalogDeviceWriter.Type_IHeaderItem.FullName);
            }

        }

        /// <summary>
        /// Method to assure the types are loaded from the api, no matter
        /// what the lazy users are doing
        /// </summary>
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                var asmData = AssemblyHelper.NwDataAssembly;
                CcHeaderItem.LoadType(asmData, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
                m_asm = asmData;
            }
        }

        /// <summary>
        /// Create a new CcHeaderItem object
        /// </summary>
        internal CcHeaderItem(string label, GenericDataTypes dataType, int stringLengthOrPrecision, bool isScientificNotation = false)
        {
            LoadType();
            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("Creating CcHeaderItem({0}, {1}, {2}, {3})", label, dataType,
                    stringLengthOrPrecision, isScientificNotation));

            // The enum is boxed as int; reflection converts it to the native enum only while both
            // share the same underlying values.
            m_headerItem = m_ctor.Invoke(new object[]
                {label, (int) dataType, stringLengthOrPrecision, isScientificNotation});
        }

        /// <summary>
        /// Create a new CcHeaderItem object from an existing object
        /// </summary>
        internal CcHeaderItem(object o)
        {
            // No type check is made here, so whatever object is passed is wrapped as is.
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("Creating CcHeaderItem({0})", o));

            m_headerItem = o;
        }

        /// <summary>
        /// The Native object for the HeaderItem
        /// </summary>
        /// <returns>The object that this class wraps up</returns>
        public object GetObject()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("CcHeaderItem content ACCESS");
            return m_headerItem;
        }
    }
}
