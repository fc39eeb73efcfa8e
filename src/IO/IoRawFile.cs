/*
 * Drives a raw file object whose type is loaded at run time from the IO assembly, implementing
 * IwIRawFileWriter: opening a file, storing method content, updating sequence row and header
 * fields, and saving. LoadType caches every property and method handle once per process and fails
 * with ReflectionTypeLoadException if any handle is missing; the constructor then creates the
 * inner object. Each operation forwards through a cached handle and logs while DebugMsg is
 * collecting. Most operations throw ObjectDisposedException once Dispose has cleared the inner
 * object. A full save sets ShouldSaveChanges before calling Save.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    class IoRawFile : IwIRawFileWriter, IDisposable
    {
        #region private
        /// <summary>
        /// Stays null until LoadType(Assembly) returns without throwing, and serves as the loaded
        /// flag for LoadType().
        /// </summary>
        private static Assembly m_asm = null;
        private static Type m_rawFileType = null;

        #region Informations on access to parameters in IO.RawFile
        private static PropertyInfo m_creatorId = null;
        private static PropertyInfo m_creatorLogon = null;

        private static MethodInfo m_methodDispose = null;
        private static MethodInfo m_methodOpen = null;
        private static MethodInfo m_methodSave = null;
        private static MethodInfo m_methodClose = null;
        private static MethodInfo m_methodGetFileName = null;
        private static MethodInfo m_methodSetShouldSaveChanges = null;
        private static MethodInfo m_methodRefreshViewOfFile = null;
        private static MethodInfo m_methodUpdateSequenceRow = null;

        private static MethodInfo m_methodSeqRow = null;
        private static MethodInfo m_methodStoreMethod = null;
        #endregion Informations on access to parameters in IO.RawFile
        #endregion private

        /// <summary>
        /// These numbers are passed as plain ints to the inner Open, whose parameter is the loaded
        /// OpenFlag type, so the values must line up with that type's values.
        /// </summary>
        public enum OpenFlag : int { ReadOnly = 0, ReadWrite = 1, CreateUnique = 2, Create = 3 };

        internal static void LoadType(Assembly asm)
        {
            m_rawFileType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".RawFile");
            Type openFlagType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".OpenFlag");
            Type sequenceRowType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".SequenceRow");

            m_rawFileType.GetMethods();
            m_rawFileType.GetProperties();
            m_creatorId = m_rawFileType.GetProperty("CreatorId", typeof(string));
            m_creatorLogon = m_rawFileType.GetProperty("CreatorLogon", typeof(string));

            m_methodDispose = m_rawFileType.GetMethod("Dispose", new Type[] { });
            m_methodOpen = m_rawFileType.GetMethod("Open", new Type[] { typeof(string), openFlagType });
            m_methodSave = m_rawFileType.GetMethod("Save", new Type[] { typeof(bool) });
            m_methodClose = m_rawFileType.GetMethod("Close", new Type[] { });
            // FileName and ShouldSaveChanges are reached through their accessor methods by name.
            // Only the getter of the first and the setter of the second are cached.
            m_methodGetFileName = m_rawFileType.GetMethod("get_FileName");
            m_methodSetShouldSaveChanges = m_rawFileType.GetMethod("set_ShouldSaveChanges");
            m_methodRefreshViewOfFile = m_rawFileType.GetMethod("RefreshViewOfFile", new Type[] { });
            m_methodStoreMethod = m_rawFileType.GetMethod("StoreMethod", new Type[] { typeof(string), typeof(string[]), typeof(string[]) });
            // SeqRow is likewise read through its get_ accessor, and the empty type array
            // restricts the match to a parameterless method.
            m_methodSeqRow = m_rawFileType.GetMethod("get_SeqRow", new Type[] { });
            m_methodUpdateSequenceRow = m_rawFileType.GetMethod("UpdateSequenceRow", new Type[] { sequenceRowType });

            // All twelve handles must resolve; otherwise the load throws and m_asm stays null, so
            // the next construction repeats the lookup.
            if ((m_creatorId == null)
             || (m_creatorLogon == null)
             || (m_methodDispose == null)
             || (m_methodOpen == null)
             || (m_methodSave == null)
             || (m_methodClose == null)
             || (m_methodGetFileName == null)
             || (m_methodSetShouldSaveChanges == null)
             || (m_methodRefreshViewOfFile == null)
             || (m_methodStoreMethod == null)
             || (m_methodSeqRow == null)
             || (m_methodUpdateSequenceRow == null))
            {
                throw new ReflectionTypeLoadException(new Type[] { }, new Exception[] { }, "Error loading all properties of RawFile from " + asm.GetName());
            }
        }
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly t_asm = AssemblyHelper.IoAssembly;
                LoadType(t_asm);
                m_asm = t_asm;
            }
        }

        #region Constructors
        internal IoRawFile()
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg("Creating IoRawFile()");
            // The empty type and argument arrays select the parameterless constructor. No file is
            // opened until Open is called.
            m_internRawFile = AssemblyHelper.CreateAssemblyTypeObject(m_rawFileType, new Type[] { }, new object[] { });
        }
        #endregion Constructors

        #region Destructor
        /// <summary>
        /// Passing false only clears the inner reference; the inner Dispose is not invoked from the
        /// finalizer.
        /// </summary>
        ~IoRawFile()
        {
            Dispose(false);
        }
        #endregion Destructor

        #region Data (Wrapper object for IO object RawFile)
        private object m_internRawFile = null;
        #endregion Data

        #region Dispose
        /// <summary>
        /// The inner reference is cleared before anything else, which makes Disposed true from then
        /// on and turns repeat calls into no-ops. The inner Dispose runs only for an explicit
        /// Dispose, and any exception it throws is swallowed.
        /// </summary>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("IoRawFile.Dispose");

            object t_ioRawFile = m_internRawFile;
            m_internRawFile = null;

            if (t_ioRawFile != null)
                if (m_methodDispose != null)
                    if (disposeEvenManagedStuff)
                    {
                        try
                        {
                            m_methodDispose.Invoke(t_ioRawFile, null);
                        }
                        catch { }
                    }
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members
        #endregion Dispose

        #region IwIRawFileWriter Members
        /// <summary>
        /// True exactly when the inner object is gone, which only Dispose causes. The guarded
        /// members below check this first.
        /// </summary>
        public bool Disposed
        {
            get
            {
                if (m_internRawFile == null) { return true; }
                return false;
            }
        }
        public bool Open(string fileName, IoRawFile.OpenFlag flag)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("IoRawFile");
            }

            // The flag is passed as its int value, and the inner result is returned and logged
            // unchanged.
            bool t_result = (bool)m_methodOpen.Invoke(m_internRawFile, new object[] { fileName, (int)flag });
            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.Open({0}, {1}) -> {2}", fileName, flag, t_result));

            return t_result;
        }

        public bool RefreshViewOfFile()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("IoRawFile");
            }

            // RefreshViewOfFile takes no arguments, so a null argument array is passed.
            bool t_result = (bool)m_methodRefreshViewOfFile.Invoke(m_internRawFile, null);
            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.RefreshViewOfFile() -> {0}", t_result));

            return t_result;
        }

        public bool ShouldSaveChanges
        {
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("IoRawFile");
                }

                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.ShouldSaveChanges = {0}", value));

                m_methodSetShouldSaveChanges.Invoke(m_internRawFile, new object[] { value });
            }
        }

        public string RawFileName
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("IoRawFile");
                }

                string t_result = (string)m_methodGetFileName.Invoke(m_internRawFile, null);
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.FileName -> {0}", t_result));

                return t_result;
            }
            set
            {
                // The file name can only be read; any assignment throws.
                throw new NotImplementedException("Set access to RawFileName is not implemented by Foundation.IO.");
            }
        }

        public bool StoringMethodContentDeletesFile
        {
            get
            {
                // Always returns true for this implementation, whatever the state of the file.
                return true;
            }
        }

        public bool StoreMethod(string methodFilename, string[] descriptions, string[] storageNames)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("IoRawFile");
            }

            // The two arrays are passed in descriptions, then storage names order.
            // StoreInstrumentMethod relies on this order when it reorders its own arguments.
            bool t_result = (bool)m_methodStoreMethod.Invoke(m_internRawFile, new object[] { methodFilename, descriptions, storageNames });
            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.StoreMethod({0}, ..., ...) -> {1}", methodFilename, t_result));

            return t_result;
        }

        public bool StoreInstrumentMethod(string instrumentMethodPath, string[] storageNames, string[] descriptions)
        {
            // StoreMethod takes the descriptions before the storage names.
            return StoreMethod(instrumentMethodPath, descriptions, storageNames);
        }
        /// <param name="partialSave">
        /// Saves all data from RAM to the hard disk,
        /// but keeps the file locked exclusively so other processes can not open it.
        /// </param>
        public bool SaveRawFile(bool partialSave)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("IoRawFile");
            }

            // For a full save, ShouldSaveChanges is set to true first, going through its own
            // disposed check and log. A partial save leaves that flag as it was.
            if (!partialSave)
            {
                ShouldSaveChanges = true;
            }

            bool t_result = (bool)m_methodSave.Invoke(m_internRawFile, new object[] {  partialSave });
            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.Save({0}) -> {1}", partialSave, t_result));

            return t_result;
        }

        public IwSampleInformation SeqRow
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("IoRawFile");
                }

                IoSequenceRow t_seqRow = null;

                object t_result = m_methodSeqRow.Invoke(m_internRawFile, new object[] { });
                if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.SeqRow() -> {0}", t_result));

                // A null inner sequence row gives null rather than an empty wrapper. Otherwise a
                // new IoSequenceRow is built around the inner row on every read.
                if (t_result != null)
                {
                    t_seqRow = new IoSequenceRow(t_result);
                }

                return t_seqRow;
             }
         }

        public bool UpdateSequenceRow(IwSampleInformation sampleInformation)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("IoRawFile");
            }

            // The caller's wrapper is unwrapped through GetObject so the inner method receives the
            // IO object it expects. A null argument throws NullReferenceException here.
            object t_sampleInformation = sampleInformation.GetObject();
            bool t_result = (bool)m_methodUpdateSequenceRow.Invoke(m_internRawFile, new object[] { t_sampleInformation });
            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.UpdateSequenceRow({0}) -> {1}", t_sampleInformation, t_result));

            return t_result;
        }

        public void UpdateFileHeader(IwFileHeader fileHeader)
        {
            // Null creator fields become empty strings, and longer values are cut to their first
            // 24 characters; a 30-character logon, for example, is stored as its first 24
            // characters.
            string t_whoCreatedId = fileHeader.WhoCreatedId == null ? "" : fileHeader.WhoCreatedId;
            string t_whoCreatedLogon = fileHeader.WhoCreatedLogon == null ? "" : fileHeader.WhoCreatedLogon;

            if (t_whoCreatedId.Length > 24) t_whoCreatedId = t_whoCreatedId.Substring(0, 24);
            if (t_whoCreatedLogon.Length > 24) t_whoCreatedLogon = t_whoCreatedLogon.Substring(0, 24);

            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.CreatorId = {0}", t_whoCreatedId));
            m_creatorId.SetValue(m_internRawFile, t_whoCreatedId, null);

            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("IoRawFile.CreatorLogon = {0}",t_whoCreatedLogon));
            m_creatorLogon.SetValue(m_internRawFile, t_whoCreatedLogon, null);
        }

        #endregion IwIRawFileWriter Members
    }
}
