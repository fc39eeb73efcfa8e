/*
 * Holds process-wide state for loading a group of external assemblies: fixed assembly names, slots
 * for the loaded Assembly objects, and values computed once and cached in static fields. Once
 * cached, a value is returned unchanged even if the environment changes later. IoAssemblyVersion
 * only gets a value after IoAssembly has been set, and LoadCheck forces the wrapper singleton to
 * be created.
 */
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace Brimerel.Prometheus.IoWrapper
{
    [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
    [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
    public static class AssemblyHelper
    {
        #region Please place all new static Variables here
        private static string m_foundationVersion = null;
        #endregion
        /// <summary>
        /// Pointer size gives the process bitness: 8 bytes means true and 4 means false. The result
        /// is computed once into the nullable field declared at the end of the class.
        /// </summary>
        internal static bool Is64Bit
        {
            get
            {
                if (m_is64bit == null)
                {
                    m_is64bit = IntPtr.Size > 4;
                }
                return (bool) m_is64bit;
            }
        }

        public static string FoundationVersion
        {
            get
            {
                if (m_foundationVersion == null)
                {
                    // The field is set to empty before the lookup, so a missing key or any
                    // exception leaves an empty string cached and the registry is never read
                    // again.
                    m_foundationVersion = "";
                    try
                    {
                        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(Is64Bit? @"Software\Wow6432Node\Brimerel Scientific\Global":  @"Software\Brimerel Scientific\Global"))
                        {
                            if (rk != null)
                            {
                                // A missing value returns the empty default. A non-string value
                                // throws on the cast, and the catch then keeps the empty string.
                                m_foundationVersion = (string)rk.GetValue("ProductVersion", "");
                            }
                        }
                    }
                    catch
                    {
                    }
                    
                }
                return m_foundationVersion;
            }
        }
        public static string IoName { get { return @"BrimerelFisher.Foundation.IO"; } }
        public static string IoFileName32 { get { return @"BrimerelFisher.Foundation.IO"; } }
        public static string IoFileName64 { get { return @"BrimerelFisher.Foundation.IO_x64"; } }
        public static string NwDataName { get { return @"BrimerelFisher.CommonCore.Data"; } }
        public static string NwWriterName { get { return @"BrimerelFisher.CommonCore.RawFileWriter"; } }
        public static string NwReaderName { get { return @"BrimerelFisher.CommonCore.RawFileReader"; } }

        public static Type GetAssemblyType(this Assembly asm, string className)
        {
            return asm.GetType(className);
        }

        /// <summary>
        /// Looks up a public constructor whose parameter types match signature exactly, then
        /// invokes it with parameters, which must match that signature in count and order.
        /// </summary>
        public static object CreateAssemblyTypeObject(Type type, Type[] signature, object[] parameters)
        {
            ConstructorInfo ci = type.GetConstructor(signature);
            type.GetConstructors();
            return ci.Invoke(parameters);
        }

        internal static Assembly IoAssembly { get ; set ;}
        private static Version m_version;
        public static Version IoAssemblyVersion
        {
            get
            {
                // The version is cached only after IoAssembly is set. While IoAssembly is null
                // this returns null and tries again on the next call.
                if (m_version == null && IoAssembly != null)
                {
                    m_version = IoAssembly.GetName().Version;
                }
                return m_version;
            }
        }
        internal static Assembly NwDataAssembly { get; set; }
        internal static Assembly NwWriterAssembly { get; set; }
        internal static Assembly NwReaderAssembly { get; set; }
        private static bool? m_is64bit;

    }

    public static class LoadCheck
    {
        /// <summary>
        /// Reading the singleton forces it to be created, so any failure during its creation
        /// surfaces here. The value itself is discarded.
        /// </summary>
        public static void Execute()
        {
            WrapperBase wb = WrapperBase.Singleton;
        }
    }
}
