/*
 * Enumerates assemblies in the global assembly cache through the Fusion COM interfaces, optionally
 * filtered by a name. The constructor builds a name object from the filter and an enumerator over
 * the cache. MoveNext pulls one IAssemblyName per call and wraps it in an Entry, which reads the
 * name, display name and version from it. The class is both the enumerable and the enumerator:
 * GetEnumerator returns a fresh instance with the same filter, so each foreach gets its own COM
 * enumerator. Each Entry releases its own COM object, separately from the Gac that produced it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Brimerel.Prometheus.IoWrapper
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed"), SuppressMessage("Microsoft.Usage", "CA2216:DisposableTypesShouldDeclareFinalizer")]
    public class Gac : IEnumerator<Gac.IEntry>, IEnumerable<Gac.IEntry>
    {
        [Flags]
        public enum AsmDisplayFlags
        {
            Version = 0x01,
            Culture = 0x02,
            PublicKeyToken = 0x04,
            PublicKey = 0x08,
            Custom = 0x10,
            ProcessorArchitecture = 0x20,
            LanguageId = 0x40,
            Retarget = 0x80,
            ConfigMask = 0x100,
            MvId = 0x200,
            /// <summary>
            /// Full combines five flags: 0x01 + 0x02 + 0x04 + 0x80 + 0x20 = 0xA7.
            /// </summary>
            Full = (Version | Culture | PublicKeyToken | Retarget | ProcessorArchitecture)
        }

        [Flags]
        private enum AsmCacheFlags
        {
            Zap = 0x01,
            Gac = 0x02,
            Download = 0x04,
            Root = 0x08,
            RootEx = 0x080
        }

        /// <summary>
        /// In these ComImport interfaces the method order defines the vtable layout, so members
        /// must not be reordered or removed, including the Reserved placeholder.
        /// </summary>
        [ComImport, InterfaceType (ComInterfaceType.InterfaceIsIUnknown), 
        Guid ("21B8916C-F28E-11D2-A473-00C04F8EF448")]
        private interface IAssemblyEnum
        {
            /// <summary>
            /// PreserveSig returns the HRESULT instead of throwing, so every caller checks it and
            /// throws through Marshal.ThrowExceptionForHR itself.
            /// </summary>
            [PreserveSig]
            int GetNextAssembly
                (IntPtr reserved, out IAssemblyName asmName, uint dwFlags);

            [PreserveSig]
            int Reset ();

            [PreserveSig]
            int Clone (out IAssemblyEnum asmEnum);
        }

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
        Guid ("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
        private interface IAssemblyName
        {
            [PreserveSig]
            int SetProperty (uint propertyId, IntPtr property, uint propertySize);

            [PreserveSig]
            int GetProperty
                (uint propertyId, IntPtr property, ref uint propertySize);

            [PreserveSig]
            int Finalize ();

            [PreserveSig]
            int GetDisplayName ([MarshalAs (UnmanagedType.LPWStr)] StringBuilder displayName,
 ref uint displayNameSize, [MarshalAs (UnmanagedType.U4)] AsmDisplayFlags displayFlags);

            [PreserveSig]
            int Reserved (IntPtr refIid, IntPtr reserved1,
                IntPtr reserved2, StringBuilder reserved3, long reserved4,
                IntPtr reserved5, uint reserved6, out IntPtr reserved7);

            [PreserveSig]
            int GetName(ref uint size, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer);

            [PreserveSig]
            int GetVersion (out uint high, out uint low);

            [PreserveSig]
            int IsEqual (IAssemblyName name, uint cmpFlags);

            [PreserveSig]
            int Clone (out IAssemblyName name);
        }

        [DllImport("Fusion.dll", CharSet = CharSet.Auto)]
        private static extern int CreateAssemblyEnum
            (out IAssemblyEnum asmEnum, IntPtr reserved, 
            IAssemblyName name,
            [MarshalAs(UnmanagedType.U4)] AsmCacheFlags flags, 
            IntPtr reserved2);

        [DllImport("Fusion.dll", CharSet = CharSet.Auto)]
        private static extern int CreateAssemblyNameObject
            (out IAssemblyName asmName,
            [MarshalAs (UnmanagedType.LPWStr)] string name, uint flags, IntPtr reserved);

        /// <summary>
        /// Each IEntry owns a COM name object. Disposing it releases that object without waiting
        /// for the finalizer.
        /// </summary>
        public interface IEntry : IDisposable
        {
            string Name {get;}
            string DisplayName {get;}
            string ArbitraryName(AsmDisplayFlags flags);
            ulong Version {get;}
        }

        private class Entry : IEntry
        {
            private IAssemblyName m_name;

            internal Entry(IAssemblyName name)
            {
                m_name = name;
            }

            ~Entry()
            {
                Dispose();
            }
            public void Dispose()
            {
                if (m_name != null)
                {
                    Marshal.ReleaseComObject(m_name);
                    m_name = null;
                }
            }

            public string Name
            {
                get
                {
                    // The code treats nChars on return as including a terminating null. For
                    // example, a 6-character name comes back as 7, and Length is set to 6.
                    uint nChars = 512;
                    StringBuilder name = new StringBuilder((int)nChars);
                    int hr = m_name.GetName(ref nChars, name);
                    if (hr != 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }
                    name.Length = (int)nChars - 1;
                    return name.ToString();
                }
            }

            public string DisplayName
            {
                get
                {
                    return ArbitraryName(AsmDisplayFlags.Full);
                }
            }

            /// <summary>
            /// The flags choose which parts the display name contains; DisplayName passes Full.
            /// </summary>
            public string ArbitraryName(AsmDisplayFlags flags)
            {
                uint nChars = 512;
                StringBuilder name = new StringBuilder((int)nChars);
                int hr = m_name.GetDisplayName(name, ref nChars, flags);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
                name.Length = (int)nChars - 1;
                return name.ToString();
            }

            public UInt64 Version
            {
                get
                {
                    uint high = 0;
                    uint low = 0;
                    int hr = m_name.GetVersion(out high, out low);
                    if (hr != 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }
                    // Packs the two 32-bit halves with high in the upper word. For example, high
                    // 0x00010002 and low 0x00030004 give 0x0001000200030004.
                    return ((((UInt64)high) << 32) | ((UInt64)low));
                }
            }
        }

        #region Construct And Clean Up

        /// <summary>
        /// Stays null when no filter text is given and is passed as-is to CreateAssemblyEnum, where
        /// a null name object applies no filter.
        /// </summary>
        private IAssemblyName m_search;

        /// <summary>
        /// Holds the entry from the last MoveNext. It is null before the first call and after the
        /// end is reached.
        /// </summary>
        private IEntry m_current;

        private IAssemblyEnum m_enum;

        /// <summary>
        /// Keeps the trimmed filter so GetEnumerator can build an independent enumeration with the
        /// same filter.
        /// </summary>
        private string m_name;

        public Gac() : this(null)
        {
        }

        public Gac(string name)
        {
            // Null and whitespace-only names both become empty, which means no filter.
            name = (name == null) ? "" : name.Trim();
            m_name = name;
            if ("" != name)
            {
                // A name containing a comma is passed with flag value 1; any other name is passed
                // with 0.
                int hr = CreateAssemblyNameObject(out m_search, name, name.Contains(",")? 0x0001u: 0x0000u, IntPtr.Zero);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
            // The enumerator is created here and restricted to the GAC cache flag, so MoveNext can
            // be called straight after construction.
            int hr2 = CreateAssemblyEnum(out m_enum, IntPtr.Zero, m_search, AsmCacheFlags.Gac, IntPtr.Zero);
            if (hr2 != 0)
            {
                // Drops the search name, if any, before throwing, because the object is not
                // returned to the caller on this path.
                Dispose();
                Marshal.ThrowExceptionForHR(hr2);
            }
        }

        ~Gac()
        {
            Dispose();
        }
        /// <summary>
        /// Each field is set to null after release, so a second call, such as the finalizer running
        /// after an explicit Dispose, does nothing. The current Entry is not released here because
        /// it owns its own COM object.
        /// </summary>
        public void Dispose()
        {
            if (m_enum != null)
            {
                Marshal.ReleaseComObject(m_enum);
                m_enum = null;
            }
            if (m_search != null)
            {
                Marshal.ReleaseComObject(m_search);
                m_search = null;
            }
        }

        #endregion

        #region IEnumerator<Entry> Members

        // Set up things so IEnumerator<Entry>.Current returns an IEntry rather than Entry.
        public IEntry Current
        {
            get
            {
                // Throws before the first MoveNext and after MoveNext has returned false, since
                // both leave m_current null.
                if (m_current == null)
                {
                    throw new InvalidOperationException("Enumeration not started or at the end");
                }
                return m_current;
            }
        }

        #endregion

        #region IEnumerator Members

        // . . . and set up things so IEnumerator.Current returns an object rather than Entry
        //  or IEntry.

        object System.Collections.IEnumerator.Current
        {
            get { return this.Current; }
        }

        public bool MoveNext()
        {
            IAssemblyName res;
            // Each successful call yields a new COM name object, which the new Entry owns. The
            // previous Entry is only dropped, not disposed.
            int hr = m_enum.GetNextAssembly(IntPtr.Zero, out res, 0);
            // HRESULT 1 ends the enumeration normally; any other nonzero value is an error.
            if (hr == 1)
            {
                //End of list
                m_current = null;
                return false;
            }
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            m_current = new Entry(res);
            return true;
        }

        /// <summary>
        /// Rewinds the COM enumerator but leaves m_current unchanged, so Current still returns the
        /// last entry until MoveNext is called again.
        /// </summary>
        public void Reset()
        {
            int hr = m_enum.Reset();
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        #endregion

        #region IEnumerable<Entry> Members
        
        public IEnumerator<IEntry> GetEnumerator()
        {
            // Returns a new enumeration over the same name, so the foreach that disposes it leaves
            // this object usable and every loop starts from the first entry.
            return new Gac(m_name);
        }


        #region IEnumerable Members

        /// <summary>
        /// Delegates to the generic form, so it also returns a fresh instance.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #endregion
    }
}
