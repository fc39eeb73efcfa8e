#region Using Directives

using System;
using System.Reflection;

#endregion

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Creates raw file writers by calling the static factory in the writer assembly through
    /// reflection.
    /// </summary>
    internal static class CcRawFileWriterFactory
    {
        #region Static Fields

        private static Assembly m_asm;
        private static Type m_rawFileWriterFactoryType;
        private static MethodInfo m_methodGetRawFileWriter;

        #endregion

        #region Properties

        internal static Type Type_IRawFileWriter { get; set; }

        #endregion

        #region Methods

        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            m_rawFileWriterFactoryType = AssemblyHelper.GetAssemblyType(writer, AssemblyHelper.NwWriterName + ".RawFileWriterFactory");
            // The result is discarded. The call only enumerates methods before the exact-signature
            // lookup below.
            m_rawFileWriterFactoryType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);

            // Needs the public static overload GetRawFileWriter(string, bool) exactly. Another
            // parameter list leaves this null.
            m_methodGetRawFileWriter = m_rawFileWriterFactoryType.GetMethod("GetRawFileWriter", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(string), typeof(bool) }, null);

            if (m_methodGetRawFileWriter == null)
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of RawFileWriterFactory from " + writer.GetName());
            }

            // The interface type is taken from the factory method's declared return type, not
            // looked up by name.
            Type_IRawFileWriter = m_methodGetRawFileWriter.ReturnType;
        }

        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.NwWriterAssembly;
                LoadType(AssemblyHelper.NwDataAssembly, asm, AssemblyHelper.NwReaderAssembly);
                m_asm = asm;
            }
        }

        internal static CcIRawFileWriter GetRawFileWriter(string filename, bool permitRenaming = true)
        {
            // Lazy load on first use. If loading throws, the type stays null and the next call
            // tries again.
            if (m_rawFileWriterFactoryType == null)
            {
                LoadType();
            }

            // Exceptions raised inside the factory reach the caller wrapped in
            // TargetInvocationException.
            object result = m_methodGetRawFileWriter.Invoke(null, new object[] { filename, permitRenaming });

            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(string.Format("CcRawFileWriterFactory.GetRawFileWriter({0}, {1}) -> {2}", filename, permitRenaming, result));
            }

            // A null from the factory is passed on as null instead of an empty wrapper.
            return result == null ? null : new CcIRawFileWriter(result);
        }

        #endregion
    }
}
