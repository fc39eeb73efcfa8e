/*
 * Wraps a writer object from the data assembly, loaded at runtime, behind the IwIRawFileWriter
 * interface and calls it only through reflection. The static LoadType resolves the writer
 * interface type, its method and property handles and two parameter types once per data assembly.
 * It stores them in static fields that every instance shares, and the constructor runs that load
 * before it checks its argument. Each instance member unwraps any Iw argument with GetObject,
 * invokes the cached handle on the held object, logs when collecting and returns the result.
 * Disposing drops the held reference and, on the explicit path, forwards Dispose to the wrapped
 * writer.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    class CcIRawFileWriter : IDisposable, IwIRawFileWriter
    {
        #region Class members

        /// <summary>
        /// Set by the parameterless LoadType once its first load has finished; while it is
        /// non-null, later calls return without touching the reflection handles.
        /// </summary>
        private static Assembly m_asm;
        /// <summary>
        /// Data assembly the handles were last loaded from. It is set only after every lookup and
        /// check in LoadType has passed, so it stays null after a failed load.
        /// </summary>
        private static Assembly m_cache;

        /// <summary>
        /// Runtime interface types used as the exact parameter types when looking up
        /// UpdateSequenceRow and UpdateFileHeader below.
        /// </summary>
        internal static Type Type_ISampleInformation { get; set; }
        internal static Type Type_IFileHeaderUpdate { get; set; }

        static Type m_iRawFileWriterType;
        static MethodInfo m_methodDispose;
        static MethodInfo m_methodRefreshViewOfFile;
        static MethodInfo m_methodStoreInstrumentMethod;
        static MethodInfo m_methodUpdateSequenceRow;
        static MethodInfo m_methodUpdateFileHeader;
        static PropertyInfo m_propertyRawFileName;
        static MethodInfo m_methodSaveRawFile;

        /// <summary>
        /// Resolves every handle from the given assemblies. A repeat call with the same data
        /// assembly returns at once. A different assembly reloads everything, including the
        /// factory's types, and replaces the static handles that all instances use.
        /// </summary>
        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            if (data == m_cache)
                return;

            // Cleared first so that if any lookup below throws, the next call with the same
            // assembly retries instead of returning early with a half-filled set of handles.
            m_cache = null;

            // Must run before Type_IRawFileWriter is read below, because this call sets it.
            CcRawFileWriterFactory.LoadType(data, writer, reader);
            Type_IFileHeaderUpdate = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Interfaces.IFileHeaderUpdate");
            Type_ISampleInformation = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Interfaces.ISampleInformation");

            m_iRawFileWriterType = CcRawFileWriterFactory.Type_IRawFileWriter;
            m_iRawFileWriterType.GetMethods();
            m_iRawFileWriterType.GetProperties();

            // Dispose is taken from IDisposable rather than from the writer type. Invoking it on
            // the writer works because of the IsAssignableFrom check below.
            m_methodDispose = typeof(IDisposable).GetMethod("Dispose", new Type[0]);
            m_methodRefreshViewOfFile = m_iRawFileWriterType.GetMethod("RefreshViewOfFile", new Type[0]);
            // Lookups need exact parameter types. StoreInstrumentMethod is matched with a fourth
            // bool parameter, which the wrapper method further down always fills with false.
            m_methodStoreInstrumentMethod = m_iRawFileWriterType.GetMethod("StoreInstrumentMethod", new Type[] { typeof(string), typeof(string[]), typeof(string[]), typeof(bool) });
            m_methodUpdateSequenceRow = m_iRawFileWriterType.GetMethod("UpdateSequenceRow", new Type[] { Type_ISampleInformation });
            m_methodUpdateFileHeader = m_iRawFileWriterType.GetMethod("UpdateFileHeader", new Type[] { Type_IFileHeaderUpdate });
            m_propertyRawFileName = m_iRawFileWriterType.GetProperty("RawFileName", typeof(string));
            m_methodSaveRawFile = m_iRawFileWriterType.GetMethod("SaveRawFile", new Type[] { typeof(bool) });

            // Any missing member means the loaded assembly doesn't match. Failing here keeps the
            // instance members from reaching a null handle later.
            if (m_methodDispose == null || m_methodRefreshViewOfFile == null || m_methodStoreInstrumentMethod == null || m_methodUpdateSequenceRow == null || m_methodUpdateFileHeader == null || m_propertyRawFileName == null || m_methodSaveRawFile == null)
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of IRawFileWriter from " + data.GetName());
            if (!typeof(IDisposable).IsAssignableFrom(m_iRawFileWriterType))
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], m_iRawFileWriterType.FullName + " doesn't implement " + typeof(IDisposable).FullName);

            m_cache = data;
        }

        /// <summary>
        /// Loads from the default data, writer and reader assemblies on first use only. m_asm is
        /// assigned after the load, so a throwing load leaves it null and the next call tries
        /// again.
        /// </summary>
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly nwAsm = AssemblyHelper.NwDataAssembly;

                LoadType(nwAsm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);

                m_asm = nwAsm;
            }
        }

        #endregion

        /// <summary>
        /// Underlying writer object. It becomes null once disposed, which is what Disposed reports.
        /// </summary>
        object m_iRawFileWriter;

        internal CcIRawFileWriter(object o)
        {
            LoadType();

            // Debug Hilfe: Aufruf von Konstruktoren verfolgen
            if (DebugMsg.Collecting)
                DebugMsg.Msg("Creating CcIRawFileWriter(" + o + ")");

            // Rejects objects that don't implement the loaded interface, so the cached handles can
            // be invoked on the one that is kept.
            if (!m_iRawFileWriterType.IsInstanceOfType(o))
                throw new InvalidCastException("object is not of type " + m_iRawFileWriterType.FullName);

            m_iRawFileWriter = o;
        }

        /// <summary>
        /// Finalizer path: it passes false, so only the reference is dropped and the wrapped
        /// writer's Dispose is not called from the finalizer.
        /// </summary>
        ~CcIRawFileWriter()
        {
            Dispose(false);  
        }

        protected void Dispose(bool disposeEvenManagedStuff)
        {
            if (DebugMsg.Collecting)
                DebugMsg.Msg("CcIRawFileWriter.Dispose");

            // Reads and clears the field before disposing, so a second Dispose sees null and does
            // nothing.
            var rfw = m_iRawFileWriter;
            m_iRawFileWriter = null;

            // Forwards Dispose only on the explicit path. Any exception from the wrapped Dispose
            // is swallowed, so disposal itself does not throw.
            if (rfw != null && m_methodDispose != null && disposeEvenManagedStuff)
                try
                {              
                    m_methodDispose.Invoke(rfw, null);       
                }
                catch { }
        }

        public bool Disposed { get { return (m_iRawFileWriter == null); } }

        #region Methods

        public void Dispose()
        {
            Dispose(true);

            // The finalizer has nothing left to do after explicit disposal.
            GC.SuppressFinalize(this);
        }

        #region IwIRawFileWriter Members

        public bool RefreshViewOfFile()
        {
            // After Dispose the target is null, so reflection throws when invoking this instance
            // method. Exceptions raised by the writer itself arrive wrapped in
            // TargetInvocationException; the same holds for every invoke below.
            bool r = (bool)m_methodRefreshViewOfFile.Invoke(m_iRawFileWriter, new object[0]);

            if (DebugMsg.Collecting)
                DebugMsg.Msg(String.Format("CcIRawFileWriter.RefreshViewOfFile() -> {0}", r));

            return r;
        }

        /// <summary>
        /// Fixed at false for this wrapper.
        /// </summary>
        public bool StoringMethodContentDeletesFile
        {
            get { return false; }
        }

        public bool StoreInstrumentMethod(string instrumentMethodPath, string[] storageNames, string[] descriptions)
        {
            // The fourth argument is false on every call; callers of this wrapper cannot set it.
            bool r = (bool)m_methodStoreInstrumentMethod.Invoke(m_iRawFileWriter, new object[] { instrumentMethodPath, storageNames, descriptions, false });

            if (DebugMsg.Collecting)
                DebugMsg.Msg(String.Format("CcIRawFileWriter.StoreInstrumentMethod({0}, {1}, {2}) -> {3}",
                    instrumentMethodPath, "{" + String.Join(",", storageNames) + "}", "{" + String.Join(",", descriptions) + "}", r));

            return r;
        }

        /// <summary>
        /// Last sample information passed to UpdateSequenceRow. If none was stored yet, SeqRow
        /// creates an empty CcSampleInformation and keeps it here.
        /// </summary>
        IwSampleInformation m_lastStoredSampleInformation;

        public IwSampleInformation SeqRow
        {
            get { 
                // Creates and keeps an empty one, so repeated reads before any update return the
                // same object.
                if (m_lastStoredSampleInformation == null)
                    m_lastStoredSampleInformation = new CcSampleInformation();
                
                return m_lastStoredSampleInformation;
            }
        }

        public bool UpdateSequenceRow(IwSampleInformation sampleInformation)
        {
            // Unwraps the runtime ISampleInformation object that the cached handle expects.
            object o = sampleInformation.GetObject();

            // Stored before the invoke, so SeqRow returns this object even if the update returns
            // false or throws.
            m_lastStoredSampleInformation = sampleInformation;

            bool r = (bool)m_methodUpdateSequenceRow.Invoke(m_iRawFileWriter, new object[] { o });

            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("CcIRawFileWriter.UpdateSequenceRow({0}) -> {1}", o.ToString(), r));

            return r;
        }

        public void UpdateFileHeader(IwFileHeader fileHeader)
        {
            // Unwrapped in the same way as UpdateSequenceRow's argument, but unlike it, nothing is
            // kept for later reads.
            object o = fileHeader.GetObject();

            m_methodUpdateFileHeader.Invoke(m_iRawFileWriter, new object[] { o });

            if (DebugMsg.Collecting)
                DebugMsg.Msg(string.Format("CcIRawFileWriter.UpdateFileHeader({0})", o.ToString()));
        }

        public string RawFileName
        {
            get
            { 
                // Read from the wrapped writer on each access; nothing is cached here.
                string r = (string)m_propertyRawFileName.GetValue(m_iRawFileWriter, null);

                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcIRawFileWriter.RawFileName -> {0}", r));

                return r;           
            }
            set {
                if (DebugMsg.Collecting)
                    DebugMsg.Msg(String.Format("CcIRawFileWriter.RawFileName = {0}", value));

                m_propertyRawFileName.SetValue(m_iRawFileWriter, value, null); 
            }
        }

        public bool SaveRawFile(bool partialSave)
        {
            // partialSave is forwarded unchanged, and the result is the wrapped writer's own.
            bool r = (bool)m_methodSaveRawFile.Invoke(m_iRawFileWriter, new object[] { partialSave });

            if (DebugMsg.Collecting)
                DebugMsg.Msg(String.Format("CcIRawFileWriter.SaveRawFile({0}) -> {1}", partialSave, r));

            return r;
        }

        #endregion


        #endregion
    }
}
