using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Read-only access to a sequence file; every native call goes through reflected handles, since
    /// the native types are known only at run time.
    /// </summary>
    internal class CcSequenceFile : IDisposable, IwSequenceFile
    {

        #region fields

        /// <summary>
        /// assembly of this wrapper class
        /// </summary>
        private static Assembly m_asm;

        /// <summary>
        /// SequenceFileReader type
        /// </summary>
        private static Type m_sequenceFileReaderType;

        /// <summary>
        /// SequenceFileAccess (result of SequenceFileReader.OpenSequence) type
        /// </summary>
        private static Type m_iSequenceFileAccessType;

        /// <summary>
        /// SequenceFileAccess.Info type
        /// </summary>
        private static Type m_iSequenceInfoType;

        /// <summary>
        /// SequenceFileAccess.Info property
        /// </summary>
        private static PropertyInfo m_info;

        /// <summary>
        /// SequenceFileAccess.IsOpen property
        /// </summary>
        private static PropertyInfo m_isOpen;

        /// <summary>
        /// SequenceFileAccess.Samples property
        /// </summary>
        private static PropertyInfo m_samples;

        /// <summary>
        /// SequenceFileAccess.Samples.Item[] (indexer) property
        /// </summary>
        private static PropertyInfo m_sampleItem;

        /// <summary>
        /// SequenceFileAccess.Info.UserLabel property
        /// </summary>
        private static PropertyInfo m_userLabel;

        /// <summary>
        /// SequenceFileReader.OpenSequence(string) static method
        /// </summary>
        private static MethodInfo m_methodOpenSequence;

        /// <summary>
        /// result of SequenceFileReader.OpenSequence method -> object of unknown type
        /// </summary>
        private object m_iSequenceFileAccess;

        #endregion

        #region constructor

        /// <summary>
        /// A method to load the types from the api assemblies
        /// </summary>
        /// <param name="data">the data assembly</param>
        /// <param name="writer">the device writer assembly</param>
        /// <param name="reader">the reader assembly</param>
        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // The sample information type must be loaded first, since the Samples property is
            // looked up as a List of that type.
            CcSampleInformation.LoadType(data, writer, reader);

            // SequenceFileReader class
            m_sequenceFileReaderType = AssemblyHelper.GetAssemblyType(reader, AssemblyHelper.NwReaderName + ".SequenceFileReader");

            // SequenceFileReader properties, and methods taking no args
            m_sequenceFileReaderType.GetMethods(
                BindingFlags.Instance |
                BindingFlags.Static |
                BindingFlags.Public |
                BindingFlags.GetProperty |
                BindingFlags.SetProperty);

            // SequenceFileReader.OpenSequence() method
            m_methodOpenSequence = m_sequenceFileReaderType.GetMethod("OpenSequence",
                (BindingFlags.Static |
                BindingFlags.Public), null, new[] { typeof(string) }, null);

            if (m_methodOpenSequence == null)
            {
                throw new ReflectionTypeLoadException(new Type[] { },
                    new Exception[] { }, "Error loading all properties of SequenceFileReader from " + reader.GetName());
            }

            // result of SequenceFileReader.OpenSequence is of type 'interface' ...
            m_iSequenceFileAccessType = m_methodOpenSequence.ReturnType;
            // Members are listed first so the interface's members are resolved before the
            // GetProperty calls below.
            m_iSequenceFileAccessType.GetMethods(); // needed for GetProperty() bleow

            // ... that has the properties we are looking for
            m_iSequenceFileAccessType.GetProperties();

            // SequenceFileAccess.Info() property
            m_info = m_iSequenceFileAccessType.GetProperty("Info");

            // SequenceFileAccess.IsOpen() property
            m_isOpen = m_iSequenceFileAccessType.GetProperty("IsOpen", typeof(bool));

            // SequenceFileAccess.Samples() property
            m_samples = m_iSequenceFileAccessType.GetProperty("Samples",
                    typeof(List<>).MakeGenericType(CcSampleInformation.Type_SampleInformation));

            // types returned by Samples property has an indexer property.
            // An indexer is a C# thing that can only beobtained by asking for
            // the special PropertyInfo named 'Item'
            // See also http://blogs.msdn.com/b/csharpfaq/archive/2004/11/10/255927.aspx
            m_sampleItem = m_samples.PropertyType.GetProperty("Item");

            // m_samples is null when Samples is absent or of another list type; that case throws
            // earlier, at the Item lookup on its property type.
            if (m_info == null || m_isOpen == null || m_sampleItem == null || m_samples == null)
            {
                throw new ReflectionTypeLoadException(new Type[] {},
                    new Exception[] { }, "Error loading all properties of SequenceFileAccess from " + reader.GetName());
            }

            // SequenceFileAccess.Info() is again an 'interface' type that has several properties ...
            m_iSequenceInfoType = m_info.PropertyType;
            m_iSequenceInfoType.GetMethods(); // need for GetProperty() below
            m_iSequenceInfoType.GetProperties();

            // ... of which i need the UserLabel property.
            m_userLabel = m_iSequenceInfoType.GetProperty("UserLabel", typeof(string[]));

            // Only a string array property named UserLabel is accepted.
            if (m_userLabel == null)
            {
                throw new ReflectionTypeLoadException(new Type[] {},
                    new Exception[] { }, "Error loading all properties of SequenceFileAccess.Info from " + reader.GetName());
            }
        }

        /// <summary>
        /// Method to assure the types are loaded from the api, no matter
        /// what the lazy users are doing
        /// </summary>
        internal static void LoadType()
        {
            // m_asm is set only after success, so a failed load is retried.
            if (m_asm == null)
            {
                var asmReader = AssemblyHelper.NwReaderAssembly;
                LoadType(AssemblyHelper.NwDataAssembly, AssemblyHelper.NwWriterAssembly, asmReader);
                m_asm = asmReader;
            }
        }

        /// <summary>
        /// Internal constructor. Do not use. Use the static factory method OpenFile()
        /// </summary>
        /// <param name="o">result of SequenceFileReader.OpenSequence method. type is unknown</param>
        private CcSequenceFile(object o)
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating CcSequenceFile(" + o + ")");

            // Rejects any object that does not implement the interface OpenSequence returns, so
            // later property reads cannot hit a wrong type.
            if (!m_iSequenceFileAccessType.IsInstanceOfType(o))
            {
                throw new InvalidCastException("object is not of type " + m_iSequenceFileAccessType.FullName);
            }

            m_iSequenceFileAccess = o;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Implements IDisposable
        /// </summary>
        public void Dispose()
        {
            // no stream to close because the file is opened with read sharing
        }

        #endregion

        #region OpenFile()

        /// <summary>
        /// Static factory method that will create a new sequenceFileReader class for the class
        /// </summary>
        /// <param name="filename">path and file name to to open in read-only mode</param>
        /// <returns>Instance of this class</returns>
        public static CcSequenceFile OpenFile(string filename)
        {
            // UserLabel is bound last, so a load that failed part way is run again.
            if (m_userLabel == null) LoadType();

            object nativeSequenceFile = m_methodOpenSequence.Invoke(null, new object[] { filename });
            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("CcSequenceFile.OpenFile({0}) -> {1}", filename, nativeSequenceFile));

            // The native open reports failure only through IsOpen, so it is turned into an
            // IOException here.
            if (!(bool)m_isOpen.GetValue(nativeSequenceFile, null))
            {
                // something went wrong, but no exception is thrown
                throw new IOException("File not opened: " + filename);
            }

            return new CcSequenceFile(nativeSequenceFile);
        }

        #endregion

        #region row access methods

        /// <summary>
        /// Direct Access Method
        /// </summary>
        /// <param name="index">Zero based index of Row to access</param>
        /// <returns>Corresponding wrapper object for Row (same as wrapper for msf/raw file)</returns>
        public IwSampleInformation GetRow(int index)
        {
            // some "interface" casting, extracting 'Samples' property from nativeSequenceFile
            var samples = m_samples.GetValue(m_iSequenceFileAccess, null);

            // again interface casting, extracting indexer from samples
            var sample = m_sampleItem.GetValue(samples, new object[] { index });

            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("CcSequenceFile.GetRow({0}) -> {1}", index, sample));

            // now create and return this types wrapper object, implementing the interface
            // IwSampleInformation
            return new CcSampleInformation(sample);
        }

        /// <summary>
        /// Returns the user labels used in the sequence file, a maximum of five strings;
        /// </summary>
        /// <returns>an array of user labels, or null</returns>
        public string[] GetUserLabels()
        {
            // some "interface" casting, extracting 'info' property from nativeSequenceFile
            var info = m_info.GetValue(m_iSequenceFileAccess, null);

            // and finally examine this object
            string[] result = (string[])m_userLabel.GetValue(info, null);

            if (DebugMsg.Collecting)
            {
                // string.Join would not be given a null array, so null is logged separately.
                if (result == null)
                {
                    DebugMsg.Msg("CcSequenceFile.GetUserLabels() -> null");
                }
                else
                {
                    DebugMsg.Msg(string.Format("CcSequenceFile.GetUserLabels() -> {{{0}}}", string.Join(", ", result)));
                }
            }

            return result;
        }

        #endregion
    }
}
