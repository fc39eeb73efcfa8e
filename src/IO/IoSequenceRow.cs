/*
 * Presents one library SequenceRow object as IwSampleInformation, forwarding each sample property
 * and GetUserText through reflected members cached in static fields. The first construction loads
 * those members for the library assembly. Each wrapper then holds a single SequenceRow, either a
 * new one from the parameterless constructor or one built from another row object, as
 * IoSequence.GetRow does with the row the library returns. String properties pass through
 * unchanged, the row number is an int, and the sample type is exchanged with the library as an
 * integer.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoSequenceRow : IwSampleInformation
    {
        private static Type m_sequenceRowType = null;
        /// <summary>
        /// Non-null only after LoadType(Assembly) completes without throwing, so it marks the
        /// cached members as usable.
        /// </summary>
        private static Assembly m_asm = null;
        /// <summary>
        /// Used only by the parameterless constructor; the other constructor binds its own
        /// signature through AssemblyHelper.
        /// </summary>
        private static ConstructorInfo m_ctor = null;
        private static PropertyInfo m_barcode = null;
        private static PropertyInfo m_comment = null;
        private static PropertyInfo m_instrumentMethodFile = null;
        private static PropertyInfo m_path = null;
        private static PropertyInfo m_rawFile = null;
        private static PropertyInfo m_rowNumber = null;
        private static PropertyInfo m_sampleId = null;
        private static PropertyInfo m_sampleName = null;
        private static PropertyInfo m_sample = null;
        /// <summary>
        /// Takes one int; LoadType rejects the type if no such overload exists.
        /// </summary>
        private static MethodInfo m_methodGetUserText = null;


        /// <summary>
        /// The wrapped library SequenceRow, created in a constructor and never replaced.
        /// </summary>
        private object m_internSequenceRow = null;

        internal IoSequenceRow()
        {
            LoadType();
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating IoSequenceRow()");
            }
            // Invokes the cached parameterless constructor directly instead of going through
            // AssemblyHelper.
            m_internSequenceRow = m_ctor.Invoke(null);
        }

        /// <summary>
        /// Requests from AssemblyHelper a constructor with a single SequenceRow parameter and
        /// passes the given object as its argument.
        /// </summary>
        public IoSequenceRow(object sequenceRow)
        {
            LoadType();
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating IoSequenceRow(object)");
            }
            m_internSequenceRow = AssemblyHelper.CreateAssemblyTypeObject(m_sequenceRowType, new Type[] { m_sequenceRowType }, new object[] { sequenceRow });
        }

        public string Barcode
        {
            get
            {
                // Each getter casts the reflected value to string; a null from the library comes
                // back as null and is logged as an empty value.
                string barcode = (string) m_barcode.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Barcode -> {0}", barcode));
                }
                return barcode;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Barcode = {0}", value));
                }
                // Setters log before writing and pass the value on as given, including null, with
                // no validation here.
                m_barcode.SetValue(m_internSequenceRow, value, null);
            }
        }

        public string Comment
        {
            get
            {
                string comment = (string) m_comment.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Comment -> {0}", comment));
                }
                return comment;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Comment = {0}", value));
                }
                m_comment.SetValue(m_internSequenceRow, value, null);
            }
        }

        public string InstrumentMethodFile
        {
            get
            {
                string instrumentMethodFile = (string) m_instrumentMethodFile.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.InstrumentMethodFile -> {0}", instrumentMethodFile));
                }
                return instrumentMethodFile;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.InstrumentMethodFile = {0}", value));
                }
                m_instrumentMethodFile.SetValue(m_internSequenceRow, value, null);
            }
        }

        public string Path
        {
            get
            {
                string path = (string) m_path.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Path -> {0}", path));
                }
                return path;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Path = {0}", value));
                }
                m_path.SetValue(m_internSequenceRow, value, null);
            }
        }

        /// <summary>
        /// Forwards to the library property named RawFile.
        /// </summary>
        public string RawFileName
        {
            get
            {
                string rawFile = (string) m_rawFile.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.RawFile -> {0}", rawFile));
                }
                return rawFile;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.RawFile = {0}", value));
                }
                m_rawFile.SetValue(m_internSequenceRow, value, null);
            }
        }

        public int RowNumber
        {
            get
            {
                // The (int) unboxing needs the library RowNumber to be a boxed int, which the
                // typed lookup in LoadType guarantees.
                int rowNumber = (int) m_rowNumber.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.RowNumber -> {0}", rowNumber));
                }
                return rowNumber;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.RowNumber = {0}", value));
                }
                m_rowNumber.SetValue(m_internSequenceRow, value, null);
            }
        }

        public string SampleId
        {
            get
            {
                string sampleId = (string) m_sampleId.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.SampleId -> {0}", sampleId));
                }
                return sampleId;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.SampleId = {0}", value));
                }
                m_sampleId.SetValue(m_internSequenceRow, value, null);
            }
        }

        public string SampleName
        {
            get
            {
                string sampleName = (string) m_sampleName.GetValue(m_internSequenceRow, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.SampleName -> {0}", sampleName));
                }
                return sampleName;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.SampleName = {0}", value));
                }
                m_sampleName.SetValue(m_internSequenceRow, value, null);
            }
        }

        /// <summary>
        /// The library value is unboxed to int and cast to the local SampleType, so the two enums
        /// correspond by number, not by name.
        /// </summary>
        public SampleType SampleType
        {
            get
            {
                // Unboxing to int works for a boxed enum whose underlying type is int; any other
                // underlying type would throw InvalidCastException.
                SampleType type = (SampleType) ((int) m_sample.GetValue(m_internSequenceRow, null));
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Sample -> {0}", type));
                }
                return type;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoSequenceRow.Sample = {0}", value));
                }
                // Writes the integer value of the local enum into the library property, which is
                // typed as the library's SampleType.
                m_sample.SetValue(m_internSequenceRow, (int) value, null);
            }
        }

        /// <summary>
        /// Returns null when the library returns null; the index is passed on without any range
        /// check here.
        /// </summary>
        public string GetUserText(int index)
        {
            string text = null;
            object intern_text = m_methodGetUserText.Invoke(m_internSequenceRow, new object[]{index});
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(String.Format("IoSequenceRow.GetUserText({0}) -> {1}", index, intern_text));
            }
            if (intern_text != null)
            {
                text = (string)intern_text;
            }
            return text;
        }

        /// <summary>
        /// Exposes the raw SequenceRow so that it can be passed to other reflected library calls.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("SequenceRow FOUNDATION ACCESS");
            }
            return m_internSequenceRow;
        }

        /// <summary>
        /// Resolves SequenceRow and the library's SampleType, then caches the parameterless
        /// constructor, nine properties and GetUserText; any null lookup throws
        /// ReflectionTypeLoadException naming the assembly.
        /// </summary>
        internal static void LoadType(Assembly asm)
        {
            m_sequenceRowType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".SequenceRow");
            // Needed because the Sample property is matched on its library enum type rather than
            // on int.
            Type sampleTypeType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".SampleType");
            m_sequenceRowType.GetMethods();
            m_sequenceRowType.GetProperties();
            m_ctor = m_sequenceRowType.GetConstructor(new Type[] { });
            m_barcode = m_sequenceRowType.GetProperty("Barcode", typeof(string));
            m_comment = m_sequenceRowType.GetProperty("Comment", typeof(string));
            m_instrumentMethodFile = m_sequenceRowType.GetProperty("InstrumentMethodFile", typeof(string));
            m_path = m_sequenceRowType.GetProperty("Path", typeof(string));
            m_rawFile = m_sequenceRowType.GetProperty("RawFile", typeof(string));
            m_rowNumber = m_sequenceRowType.GetProperty("RowNumber", typeof(int));
            m_sampleId = m_sequenceRowType.GetProperty("SampleId", typeof(string));
            m_sampleName = m_sequenceRowType.GetProperty("SampleName", typeof(string));
            // Matched by name and the library enum type, so a Sample property of any other type
            // leaves this null.
            m_sample = m_sequenceRowType.GetProperty("Sample", sampleTypeType);
            m_methodGetUserText = m_sequenceRowType.GetMethod("GetUserText", new Type[] {typeof (int)});

            // Every cached member must resolve; earlier fields keep their new values even when
            // this check throws.
            if (m_ctor == null || m_barcode == null || m_comment == null || m_instrumentMethodFile == null || m_path == null || m_rawFile == null || m_rowNumber == null || m_sampleId == null || m_sampleName == null || m_sample == null ||
                m_methodGetUserText == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new Type[] { }, new Exception[] { },
                    "Error loading all properties of SequenceRow from " + asm.GetName());
            }
        }

        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.IoAssembly;
                // LoadType(Assembly) must finish before m_asm is set; otherwise a failed load
                // would be mistaken for a completed one.
                LoadType(asm);
                m_asm = asm;
            }
        }
    }
}
