using System;
using System.Reflection;
using Brimerel.Prometheus.IoWrapper.CommonCore;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Static factory for raw file writers, reached by reflection on the writer assembly.
    /// </summary>
    internal static class CcRawFileWriterFactory
    {
        /// <summary>
        /// The assembly the type was loaded from
        /// </summary>
        private static Assembly m_asm;

        /// <summary>
        /// The type of the RawFileWriterFactory
        /// </summary>
        private static Type m_factoryType;

        /// <summary>
        /// Loads the CreateRawFileWriter(string,bool) static creator method
        /// </summary>
        private static MethodInfo m_createRawFileWriter;

        /// <summary>
        /// The declared return type of CreateRawFileWriter, the vendor's writer interface
        /// </summary>
        internal static Type Type_IRawFileWriter { get; set; }

        /// <summary>
        /// A method to load the types from the api assemblies
        /// </summary>
        /// <param name="data">the data assembly</param>
        /// <param name="writer">the device writer assembly</param>
        /// <param name="reader">the reader assembly</param>
        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            m_factoryType = AssemblyHelper.GetAssemblyType(writer, AssemblyHelper.NwWriterName + ".RawFileWriterFactory");
            m_factoryType.GetMethods(
                BindingFlags.Instance |
                BindingFlags.Static |
                BindingFlags.Public |
                BindingFlags.GetProperty |
                BindingFlags.SetProperty);

            // Only the public static overload taking a string and a bool is accepted.
            m_createRawFileWriter = m_factoryType.GetMethod("CreateRawFileWriter",
                (BindingFlags.Static |
                BindingFlags.Public), null, new[] {typeof (string), typeof (bool)}, null);

            if (m_createRawFileWriter == null)
            {
                throw new ReflectionTypeLoadException(new Type[] {},
                    new Exception[] { }, "Error loading all properties of RawFileWriterFactory from " + writer.GetName());
            }

            Type_IRawFileWriter = m_createRawFileWriter.ReturnType;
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
        /// Static method that will create the writer for the class
        /// </summary>
        /// <param name="filename">Where the writer should save the data</param>
        /// <param name="permitRenaming">true to allow renaming if file exists, false not to allow</param>
        /// <returns>An instance of the CcIRawFileWriter</returns>
        internal static CcIRawFileWriter GetRawFileWriter(string filename, bool permitRenaming = true)
        {
            // Testing the handle rather than m_asm means an earlier three-argument load is reused.
            if (m_createRawFileWriter == null) LoadType();
            object nativeWriter = m_createRawFileWriter.Invoke(null, new object[] {filename, permitRenaming});

            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("RawFileWriterFactory.CreateRawFileWriter({0},{1}) -> {2}",
                    filename, permitRenaming, nativeWriter));
            // A null native writer is returned as null instead of wrapped.
            return nativeWriter == null ? null : new CcIRawFileWriter(nativeWriter);
        }
    }
}
