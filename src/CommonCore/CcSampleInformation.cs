/*
 * Wraps a SampleInformation object that is loaded at run time, and exposes its properties through
 * IwSampleInformation using cached reflection handles. The static LoadType pair first loads the
 * CcIRawFileWriter types, then resolves the SampleInformation type, its parameterless constructor
 * and ten properties into static fields shared by every instance. It throws
 * ReflectionTypeLoadException if a handle is missing or if the type does not implement
 * CcIRawFileWriter.Type_ISampleInformation. An instance either creates a fresh reflected object or
 * wraps one supplied by the caller. Every accessor then forwards to that object and logs through
 * DebugMsg while collection is on.
 */
#region Using Directives

using System;
using System.Reflection;

#endregion

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    internal class CcSampleInformation : IwSampleInformation
    {
        #region Static Fields

        /// <summary>
        /// Serves as the "already loaded" marker. It is set only after a successful three-argument
        /// LoadType, so a failed load is retried on the next construction.
        /// </summary>
        private static Assembly m_asm;
        private static ConstructorInfo m_ctor;
        private static PropertyInfo m_barcode;
        private static PropertyInfo m_comment;
        private static PropertyInfo m_instrumentMethodFile;
        private static PropertyInfo m_path;
        private static PropertyInfo m_rawFileName;
        private static PropertyInfo m_rowNumber;
        private static PropertyInfo m_sampleId;
        private static PropertyInfo m_sampleName;
        private static PropertyInfo m_sampleType;
        private static PropertyInfo m_userText;
        /// <summary>
        /// Internal rather than private, so other classes in the assembly can read the resolved
        /// type once LoadType has run. It is null before then.
        /// </summary>
        internal static Type Type_SampleInformation;

        #endregion

        #region Fields

        /// <summary>
        /// The reflected object that every property and GetUserText reads and writes.
        /// </summary>
        private object m_sampleInformation;

        #endregion

        #region Properties

        public string Barcode
        {
            get
            {
                var result = (string)m_barcode.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.Barcode -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.Barcode = {0}", value));
                }

                m_barcode.SetValue(m_sampleInformation, value, null);
            }
        }

        public string Comment
        {
            get
            {
                var result = (string)m_comment.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.Comment -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.Comment = {0}", value));
                }

                m_comment.SetValue(m_sampleInformation, value, null);
            }
        }

        public string InstrumentMethodFile
        {
            get
            {
                var result = (string)m_instrumentMethodFile.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.InstrumentMethodFile -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.InstrumentMethodFile = {0}", value));
                }

                m_instrumentMethodFile.SetValue(m_sampleInformation, value, null);
            }
        }

        public string Path
        {
            get
            {
                var result = (string)m_path.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.Path -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.Path = {0}", value));
                }

                m_path.SetValue(m_sampleInformation, value, null);
            }
        }

        public string RawFileName
        {
            get
            {
                var result = (string)m_rawFileName.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.RawFileName -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.RawFileName = {0}", value));
                }

                m_rawFileName.SetValue(m_sampleInformation, value, null);
            }
        }

        public int RowNumber
        {
            get
            {
                // LoadType looked the property up as int, so the direct unbox matches the boxed
                // value.
                var result = (int)m_rowNumber.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.RowNumber -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.RowNumber = {0}", value));
                }

                m_rowNumber.SetValue(m_sampleInformation, value, null);
            }
        }

        public string SampleId
        {
            get
            {
                var result = (string)m_sampleId.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.SampleId -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.SampleId = {0}", value));
                }

                m_sampleId.SetValue(m_sampleInformation, value, null);
            }
        }

        public string SampleName
        {
            get
            {
                var result = (string)m_sampleName.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.SampleName -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.SampleName = {0}", value));
                }

                m_sampleName.SetValue(m_sampleInformation, value, null);
            }
        }

        public SampleType SampleType
        {
            get
            {
                // The reflected property holds the loaded assembly's SampleType enum. It is
                // unboxed as int and cast to the local enum, so the two are matched by number, and
                // the unbox throws InvalidCastException if the reflected enum is not int-based.
                var result = (SampleType)(int)m_sampleType.GetValue(m_sampleInformation, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.SampleType -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcSampleInformation.SampleType = {0}", value));
                }

                // The local enum is handed over as its int value, so the reflected property
                // receives the same number.
                m_sampleType.SetValue(m_sampleInformation, (int)value, null);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Reads the whole UserText array on each call and returns one element. An index outside
        /// the array throws IndexOutOfRangeException, and a null array throws
        /// NullReferenceException. Both happen even while logging, because the debug message also
        /// indexes the array.
        /// </summary>
        public string GetUserText(int index)
        {
            var list = (string[])m_userText.GetValue(m_sampleInformation, null);
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(string.Format("CcSampleInformation.GetUserText({0}) -> {1}", index, list[index]));
            }

            return list[index];
        }

        /// <summary>
        /// Returns the live reflected object. This is the same reference that was created in the
        /// constructor or passed to CcSampleInformation(object).
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("CcSampleInformation content ACCESS");
            }

            return m_sampleInformation;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resolves every reflection handle from the data assembly. The writer and reader
        /// assemblies are only passed on to CcIRawFileWriter.LoadType.
        /// </summary>
        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Runs first so that CcIRawFileWriter.Type_ISampleInformation is available for the
            // interface check at the end of this method.
            CcIRawFileWriter.LoadType(data, writer, reader);

            Type_SampleInformation = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.SampleInformation");

            var typeSampletype = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.SampleType");

            Type_SampleInformation.GetMethods();
            Type_SampleInformation.GetProperties();

            // An empty type array selects the public parameterless constructor. A null result is
            // caught by the check below.
            m_ctor = Type_SampleInformation.GetConstructor(new Type[0]);

            m_barcode = Type_SampleInformation.GetProperty("Barcode", typeof(string));
            m_comment = Type_SampleInformation.GetProperty("Comment", typeof(string));
            m_instrumentMethodFile = Type_SampleInformation.GetProperty("InstrumentMethodFile", typeof(string));
            m_path = Type_SampleInformation.GetProperty("Path", typeof(string));
            m_rawFileName = Type_SampleInformation.GetProperty("RawFileName", typeof(string));
            m_rowNumber = Type_SampleInformation.GetProperty("RowNumber", typeof(int));
            m_sampleId = Type_SampleInformation.GetProperty("SampleId", typeof(string));
            m_sampleName = Type_SampleInformation.GetProperty("SampleName", typeof(string));
            // The enum type resolved above lets this lookup match SampleType by its return type. A
            // property of any other type gives null.
            m_sampleType = Type_SampleInformation.GetProperty("SampleType", typeSampletype);
            // UserText must be exactly a string array; with any other type the lookup returns null
            // and the load fails.
            m_userText = Type_SampleInformation.GetProperty("UserText", typeof(string[]));

            // All eleven handles are checked together. The message names the assembly but not
            // which member failed to resolve.
            if (m_ctor == null || m_barcode == null || m_comment == null || m_instrumentMethodFile == null || m_path == null || m_rawFileName == null
                || m_rowNumber == null
                || m_sampleId == null
                || m_sampleName == null
                || m_sampleType == null
                || m_userText == null)
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of SampleInformation from " + data.GetName());
            }

            // Checks that SampleInformation implements CcIRawFileWriter.Type_ISampleInformation,
            // or the load fails with the full names of both types.
            if (!CcIRawFileWriter.Type_ISampleInformation.IsAssignableFrom(Type_SampleInformation))
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], Type_SampleInformation.FullName + " doesn't implement " + CcIRawFileWriter.Type_ISampleInformation.FullName);
            }
        }

        /// <summary>
        /// Lazy entry point for both constructors. It records the data assembly only after LoadType
        /// succeeds, so a failed load is retried.
        /// </summary>
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.NwDataAssembly;
                LoadType(asm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
                m_asm = asm;
            }
        }

        /// <summary>
        /// Creates a new reflected SampleInformation object that this wrapper owns.
        /// </summary>
        internal CcSampleInformation()
        {
            LoadType();

            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating CcSampleInformation()");
            }

            this.m_sampleInformation = m_ctor.Invoke(null);
        }

        /// <summary>
        /// Wraps an existing object without checking its type. LoadType still runs because the
        /// property handles are needed for every access. An object that is not a SampleInformation
        /// fails only when a property is first used.
        /// </summary>
        internal CcSampleInformation(object o)
        {
            LoadType();

            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating CcSampleInformation()");
            }

            this.m_sampleInformation = o;
        }

        #endregion
    }
}
