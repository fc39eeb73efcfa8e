namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Static factory for native device writers; the interface types of the writers are taken from
    /// the return types of its creator methods.
    /// </summary>
    internal static class CcDeviceWriterFactory
    {
        /// <summary>
        /// The assembly the type was loaded from
        /// </summary>
        private static System.Reflection.Assembly m_asm;

        /// <summary>
        /// The type of the DeviceWriterFactory
        /// </summary>
        private static System.Type m_deviceWriterFactoryType;

        /// <summary>
        /// The static mass spec device writer creator method handle
        /// </summary>
        private static System.Reflection.MethodInfo m_methodCreateMassSpecWriter;

        /// <summary>
        /// The static Ms analog device writer creator method handle
        /// </summary>
        private static System.Reflection.MethodInfo m_methodCreateMsAnalogWriter;

        /// <summary>
        /// The type of the MassSpec device writer interface
        /// </summary>
        internal static System.Type Type_IMassSpecDeviceWriter { get; set; }

        /// <summary>
        /// The type of the Analog device writer interface
        /// </summary>
        internal static System.Type Type_IAnalogDeviceWriter { get; set; }


        /// <summary>
        /// A method to load the types from the api assemblies
        /// </summary>
        /// <param name="data">the data assembly</param>
        /// <param name="writer">the device writer assembly</param>
        /// <param name="reader">the reader assembly</param>
        internal static void LoadType(System.Reflection.Assembly data, System.Reflection.Assembly writer, System.Reflection.Assembly reader)
        {
            // then load the Factory
            m_deviceWriterFactoryType = AssemblyHelper.GetAssemblyType(writer, AssemblyHelper.NwWriterName + ".DeviceWriterFactory");

            // try to load all methods and properties in order to show up errors asap
            m_deviceWriterFactoryType.GetMethods(
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.GetProperty |
                System.Reflection.BindingFlags.SetProperty);

            // Only a public static overload taking a single string is accepted, so overloads with
            // other parameters are ignored.
            m_methodCreateMassSpecWriter = m_deviceWriterFactoryType.GetMethod("CreateMassSpecWriter",
                (System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public),
                null, new[] { typeof(string) }, null);

            m_methodCreateMsAnalogWriter = m_deviceWriterFactoryType.GetMethod("CreateMsAnalogWriter",
                (System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public),
                null, new[] { typeof(string) }, null);

            if (m_methodCreateMassSpecWriter == null ||
                m_methodCreateMsAnalogWriter == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[] {},
                    new System.Exception[] { },
                    "Error loading all properties of DeviceWriterFactory from " + writer.GetName());
            }

            // These return types become the interface types that other wrappers test conformance
            // against, so this loader must run before them.
            Type_IMassSpecDeviceWriter = m_methodCreateMassSpecWriter.ReturnType;
            Type_IAnalogDeviceWriter = m_methodCreateMsAnalogWriter.ReturnType;
        }

        /// <summary>
        /// Method to assure the types are loaded from the api, no matter
        /// what the lazy users are doing
        /// </summary>
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                var asmWriter = AssemblyHelper.NwWriterAssembly;
                LoadType(AssemblyHelper.NwDataAssembly, asmWriter, AssemblyHelper.NwReaderAssembly);
                m_asm = asmWriter;
            }
        }

        /// <summary>
        /// Static method that will create the massSpec writer for the class
        /// </summary>
        /// <param name="filename">Where the writer will save the data</param>
        /// <returns>An instance of the CcIMassSpecDeviceWriter, or null</returns>
        internal static CcIMassSpecDeviceWriter CreateMassSpecWriter(string filename)
        {
            // Testing the method handle instead of m_asm also covers a load done through the
            // three-argument overload, which never sets m_asm.
            if (m_methodCreateMassSpecWriter == null) LoadType();

            object nativeWriter = m_methodCreateMassSpecWriter.Invoke(null, new object[] { filename });

            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("DeviceWriterFactory.CreateMassSpecWriter({0}) -> {1}",
                    filename, nativeWriter));

            // A null native writer is passed on as null rather than wrapped, so callers must check
            // the result.
            return nativeWriter == null ? null : new CcIMassSpecDeviceWriter(nativeWriter);
        }

        /// <summary>
        /// Static method that will create the MS analog writer for the class
        /// </summary>
        /// <param name="filename">Where the writer will save the data</param>
        /// <returns>An instance of the CcIAnalogDeviceWriter, or null</returns>
        internal static CcIAnalogDeviceWriter CreateMsAnalogWriter(string filename)
        {
            if (m_methodCreateMsAnalogWriter == null) LoadType();

            object nativeWriter = m_methodCreateMsAnalogWriter.Invoke(null, new object[] { filename });

            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("DeviceWriterFactory.CreateMsAnalogWriter({0}) -> {1}",
                    filename, nativeWriter));

            return nativeWriter == null ? null : new CcIAnalogDeviceWriter(nativeWriter);
        }
    }
}
