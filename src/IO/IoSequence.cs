/*
 * Opens a library Sequence object through reflection and hands out its rows and user column labels
 * as wrapper types. The methods and the OpenFlag parameter type are resolved once into static
 * fields on first construction. Each instance then owns one library Sequence created with its
 * parameterless constructor. A caller creates the wrapper, calls Open with a file name, reads rows
 * by index with GetRow and labels with GetUserLabels, and finally disposes it to release the
 * library object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoSequence : IDisposable, IwSequenceFile
    {
        /// <summary>
        /// Sent to the library as its integer value, so ReadOnly 0, ReadWrite 1, CreateUnique 2 and
        /// Create 3 must match the numbering of the library's OpenFlag.
        /// </summary>
        public enum OpenFlag
        {
            ReadOnly,
            ReadWrite,
            CreateUnique,
            Create
        }

        private static Assembly m_asm = null;
        private static Type m_sequenceType = null;
        private static MethodInfo m_methodDispose = null;
        private static MethodInfo m_methodOpen = null;
        private static MethodInfo m_methodClose = null;
        private static MethodInfo m_methodGetRow = null;
        private static MethodInfo m_methodGetUserColumnLabel = null;

        private object m_internSequenceFile = null;


        internal IoSequence()
        {
            LoadType();
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating Sequence()");
            }
            m_internSequenceFile = AssemblyHelper.CreateAssemblyTypeObject(m_sequenceType, new Type[] { }, new object[] { });
        }


        ~IoSequence()
        {
            Dispose(false);
        }

        protected void Dispose(bool disposeEvenManagedStuff)
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Sequence.Dispose");
            }
            // The field is cleared before the library call, so a repeated Dispose finds null and
            // does nothing; exceptions from the library Dispose are swallowed.
            object internSequenceFile = m_internSequenceFile;
            m_internSequenceFile = null;
            // The finalizer passes false, so only an explicit Dispose() reaches the library's
            // Dispose.
            if (internSequenceFile != null && m_methodDispose != null && disposeEvenManagedStuff)
            {
                try
                {
                    m_methodDispose.Invoke(internSequenceFile, null);
                }
                catch
                {
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        internal bool Open(string fileName, OpenFlag flag)
        {
            // Returns the library's boolean result as it is; exceptions thrown inside the library
            // propagate as TargetInvocationException.
            bool ret = (bool)m_methodOpen.Invoke(m_internSequenceFile, new object[] { fileName, (int)flag });
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(String.Format("Sequence.Open({0}, {1}) -> {2}", fileName, flag, ret));
            }
            return ret;
        }

        private void Close()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(String.Format("Sequence.Close()"));
            }
            m_methodClose.Invoke(m_internSequenceFile, null);
        }

        /// <summary>
        /// Returns null when the library returns no row for the index; otherwise the row is handed
        /// to IoSequenceRow's one-argument constructor.
        /// </summary>
        public IwSampleInformation GetRow(int index)
        {
            IoSequenceRow ref_row = null;
            object intern_row = m_methodGetRow.Invoke(m_internSequenceFile, new object[] { index });
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(String.Format("Sequence.GetRow({0}) -> {1}", index, intern_row));
            }
            if (intern_row != null)
            {
                ref_row = new IoSequenceRow(intern_row);
            }
            return ref_row;
        }

        private string GetUserLabel(int index)
        {
            string label = null;
            object intern_label = m_methodGetUserColumnLabel.Invoke(m_internSequenceFile, new object[] {index});
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg(String.Format("Sequence.GetUserColumnLabel({0}) -> {1}", index, intern_label));
            }
            if (intern_label != null)
            {
                label = (string)intern_label;
            }
            return label;
        }
        /// <summary>
        /// Asks for labels at indexes 0 to 39 and stops at the first null or exception, so only a
        /// gap-free prefix is returned. Example: labels at 0 and 1 with null at 2 give a
        /// two-element array, and a label at 3 is never read.
        /// </summary>
        public string[] GetUserLabels()
        {
            List<string> labels = new List<string>();
            for (int i = 0; i < 40; ++i)
            {
                try
                {
                    string s = GetUserLabel(i);
                    if (s == null)
                        break;
                    labels.Add(s);
                }
                catch
                {
                    break;
                }
            }
            return labels.ToArray();
        }
        internal static void LoadType(Assembly asm)
        {
            m_sequenceType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".Sequence");
            Type openFlagType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".OpenFlag");
            m_sequenceType.GetMethods();
            m_sequenceType.GetProperties();
            m_methodDispose = m_sequenceType.GetMethod("Dispose", new Type[] { });
            // Open is matched on string and the library's OpenFlag type, which is why that type is
            // resolved first.
            m_methodOpen = m_sequenceType.GetMethod("Open", new Type[] { typeof(string), openFlagType });
            m_methodClose = m_sequenceType.GetMethod("Close", new Type[] { });
            m_methodGetRow = m_sequenceType.GetMethod("GetRow", new Type[] { typeof(int) });
            m_methodGetUserColumnLabel = m_sequenceType.GetMethod("GetUserColumnLabel", new Type[] { typeof(int) });

            if (m_methodDispose == null || m_methodOpen == null || m_methodClose == null || m_methodGetRow == null || m_methodGetUserColumnLabel == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new Type[] { }, new Exception[] { },
                    "Error loading all properties of Sequence from " + asm.GetName());
            }
        }

        internal static void LoadType()
        {
            // Loads on the first call only; m_asm stays null if loading throws, so the next
            // construction tries again.
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.IoAssembly;
                LoadType(asm);
                m_asm = asm;
            }
        }
    }
}
