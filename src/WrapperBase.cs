/*
 * Defines the abstract factory through which callers create RAW file writers, headers, scan events
 * and sequence readers, and picks one concrete backend at run time. Singleton runs the search
 * under a lock. Registry settings give a preferred and an avoided system. The lookups are then
 * tried in order: AppDomain, load by name, and each search directory by file. The GAC comes second
 * or last, depending on whether CommonCore is avoided. A system that is found but not preferred is
 * kept as a last resort. A failed search leaves the singleton null, so the next access searches
 * again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;



namespace Brimerel.Prometheus.IoWrapper
{

    /// <summary>
    /// LoadSingleton builds either CcWrapper or IoWrapper as the concrete instance.
    /// </summary>
    public abstract class WrapperBase
    {

        public abstract IwAnalogScanIndex CreateAnalogScanIndex();
        public abstract IwIMassSpecDeviceWriter CreateMassSpecWriter(string filename);
        public abstract IwIAnalogDeviceWriter CreateMsAnalogWriter(string filename);
        public abstract IwFileHeader CreateFileHeader();
        public abstract IwHeaderItem CreateHeaderItem(string label, GenericDataTypes dataType, int stringLengthOrPrecision = 0, bool isScientificNotation = false);
        public abstract IwInstrumentData CreateInstrumentData();
        public abstract IwIRawFileWriter CreateRawFileWriter(string filename, bool permitRenaming = true);
        public abstract IwMassSpecGenericHeaders CreateMassSpecGenericHeaders();
        public abstract IwMassSpecRunHeaderInfo CreateMassSpecRunHeaderInfo();
        public abstract IwMsReaction CreateMsReaction();
        public abstract IwMsStage CreateMsStage(List<IwMsReaction> reactions);
        public abstract IwRange CreateRange(double low, double high);
        public abstract IwSampleInformation CreateSampleInformation();
        public abstract IwScanEventBuilder CreateScanEventBuilder();
        public abstract IwScanEventsBuilder CreateScanEventsBuilder();
        public abstract IwScanStatistics CreateScanStatistics();
        public abstract IwSequenceFile OpenSequenceFile(string filename);

        /// <summary>
        /// Takes the builder by ref. IoWrapper only reads it, and throws when it cannot be turned
        /// into a filter.
        /// </summary>
        public abstract string GetFilterString(ref IwScanEventBuilder scanEvent);
        public abstract string GetSystemDescription();


        /// <summary>
        /// Holds the loaded wrapper, or null until a search succeeds.
        /// </summary>
        private static WrapperBase m_singleton = null;
        /// <summary>
        /// Turns false after the first failed search. The error box then appears at most once per
        /// process, while later accesses still retry without showing it.
        /// </summary>
        private static bool m_first = true;
        /// <summary>
        /// Use this property to get the singleton of the wrapper.
        /// The wrapper caches the internal assembly loaded so that loading is faster the second time.
        /// </summary>
        public static WrapperBase Singleton
        {
            // Synchronized, so threads reading this at the same time on first use run the search
            // one after the other and share the wrapper it loads.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (m_singleton == null)
                {
                    m_singleton = LoadSingleton();
                    if ((m_singleton == null) && m_first)
                    {
                        m_first = false;
                        // ServiceNotification shows the box on the active desktop even when the
                        // caller runs as a service. The caption is the module name of the running
                        // process.
                        MessageBox.Show("Unable to load an assembly set being able to write RAW files", Process.GetCurrentProcess().MainModule.ModuleName, MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    }
                }
                return m_singleton;
            }
        }


        /// <summary>
        /// Checked in the CommonCore branch of LoadSingleton, where true skips the trial RAW write.
        /// Set it before the first Singleton access for it to have any effect.
        /// </summary>
        public static bool NotWritingRawfiles { get; set; } = false;

        internal WrapperBase()
        {
        }

        /// <summary>
        /// Remembers a system that was found but is not the preferred one. It keeps the lookup,
        /// base path and probed names needed to load that system later without probing again.
        /// </summary>
        private class LoaderCandidate
        {
            public WrapperSystem System;
            public ProbingLoader.Lookup Lookup;
            public string BasePath;
            public AssemblyName[] Names;
        }

        /// <summary>
        /// Maps a registry text to a system, ignoring case. For example, "CC" and "commoncore" give
        /// CommonCore, "Platform" gives Foundation, and null or any other text gives None.
        /// </summary>
        private static void Interpret(string stringValue, out WrapperSystem value)
        {
            if (stringValue == null)
            {
                value = WrapperSystem.None;
                return;
            }

            switch (stringValue.ToLowerInvariant())
            {
                case "commoncore":
                case "cc":
                {
                    value = WrapperSystem.CommonCore;
                    break;
                }

                case "foundation":
                case "foundation.io":
                case "platform":
                {
                    value = WrapperSystem.Foundation;
                    break;
                }

                default:
                {
                    value = WrapperSystem.None;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the install path and the preferred and avoided systems from HKLM. A missing key, a
        /// missing value or a non-string value leaves that output at its default. Each value is
        /// read in its own try, so one bad entry does not lose the others.
        /// </summary>
        private static void GetGlobalSettings(out string globalPath, out WrapperSystem preferred, out WrapperSystem avoid)
        {
            globalPath = null;
            preferred = WrapperSystem.None;
            avoid = WrapperSystem.None;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AssemblyHelper.Is64Bit ? @"SOFTWARE\Wow6432Node\Brimerel Exactive" : @"SOFTWARE\Brimerel Exactive"))
                {
                    if (key != null)
                    {
                        try
                        {
                            globalPath = (string)key.GetValue("Global Path", null);
                        }
                        catch
                        {
                        }

                        try
                        {
                            Interpret((string)key.GetValue("Preferred IoSystem3134", null), out preferred);
                        }
                        catch
                        {
                        }

                        try
                        {
                            Interpret((string)key.GetValue("Avoided IoSystem3134", null), out avoid);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            // On a runtime whose major version is below 4, CommonCore is added to the avoided set
            // whatever the registry says.
            if (Environment.Version.Major < 4)
            {
                avoid |= WrapperSystem.CommonCore;
            }
        }

        /// <summary>
        /// Builds the ordered directory list used for probing by file. The process directory comes
        /// first, then each PATH entry, then the fixed program folder, this assembly's directory
        /// and its fallback, and the process fallback. When a global path is set, its bin and
        /// bin\Fallback are added last. Duplicates are dropped without regard to case, keeping the
        /// first position. Comparison is by exact text, so a trailing backslash makes two entries
        /// differ. Only directories that exist when checked are returned.
        /// </summary>
        private static List<string> GetAllSearchPaths(string globalPath)
        {
            List<string> searchPaths = new List<string>(Environment.GetEnvironmentVariable("PATH").Split(';'));
            searchPaths.Insert(0, Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));
            searchPaths.Add(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Brimerel"), "Foundation"));
            string path = Path.GetDirectoryName(typeof(AssemblyHelper).Assembly.Location);
            searchPaths.Add(path);
            searchPaths.Add(Path.Combine(path, "fallback"));
            searchPaths.Add(Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "fallback"));

            if (!string.IsNullOrEmpty(globalPath))
            {
                searchPaths.Add(Path.Combine(globalPath, "bin"));
                searchPaths.Add(Path.Combine(Path.Combine(globalPath, "bin"), "Fallback"));
            }

            HashSet<string> knownDirectories = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            List<string> result = new List<string>();
            foreach (string directory in searchPaths)
            {
                if (!knownDirectories.Contains(directory))
                {
                    knownDirectories.Add(directory);
                    try
                    {
                        if (Directory.Exists(directory))
                        {
                            result.Add(directory);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tries CommonCore and then Foundation with one lookup kind, and returns the first wrapper
        /// built. When a preference is set, the first non-preferred system found is parked in
        /// lastResort instead of being loaded. Once lastResort is filled, non-preferred systems are
        /// no longer probed at all. Example: with Foundation preferred, nothing avoided and both
        /// present in the AppDomain, CommonCore is parked and Foundation is loaded and returned.
        /// Load failures are swallowed and the next system is tried.
        /// </summary>
        private static WrapperBase LoadSingleton(ProbingLoader.Lookup lookup, string basePath, WrapperSystem preferred, WrapperSystem avoid, ref LoaderCandidate lastResort)
        {
            foreach (WrapperSystem current in new WrapperSystem[] { WrapperSystem.CommonCore, WrapperSystem.Foundation })
            {
                if ((avoid & current) == 0)
                {
                    if (lastResort != null && preferred != WrapperSystem.None && (preferred & current) == 0)
                    {
                        continue;
                    }

                    AssemblyName[] names = ProbingLoader.ProbeFor(current, lookup, basePath);

                    if ((names != null) && (lastResort == null) && preferred != WrapperSystem.None && (preferred & current) == 0)
                    {
                        lastResort = new LoaderCandidate
                        {
                            System = current,
                            Lookup = lookup,
                            BasePath = basePath,
                            Names = names
                        };

                        continue;
                    }

                    try
                    {
                        if (names != null)
                        {
                            // Loading happens before the switch, so a Load that throws skips the
                            // constructor and the loop moves on to the next system.
                            ProbingLoader.Load(current, lookup, basePath, names);

                            switch (current)
                            {
                                case WrapperSystem.CommonCore:
                                    {
                                        if (!NotWritingRawfiles)
                                        {
                                            // Make a dummy RawFileWriter to check permission to write a RAW file early on.
                                            string tmp= null;
                                            try
                                            {
                                                // GetTempFileName creates an empty file, and
                                                // deleting it leaves a new unused path for the
                                                // writer to create. Every error here is swallowed,
                                                // so the wrapper is returned whether or not the
                                                // trial write worked.
                                                tmp= System.IO.Path.GetTempFileName();
                                                System.IO.File.Delete(tmp);
                                                // but we need to open the file for a moment
                                                try
                                                {
                                                    using (CommonCore.CcRawFileWriterFactory.GetRawFileWriter(tmp, false))
                                                    {
                                                        using (CommonCore.CcDeviceWriterFactory.CreateMassSpecWriter(tmp))
                                                        {
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                // Removes whatever the trial writer left at the
                                                // temporary path.
                                                System.IO.File.Delete(tmp);
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        return new CommonCore.CcWrapper();
                                    }

                                case WrapperSystem.Foundation:
                                    {
                                        return new IO.IoWrapper();
                                    }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the lookups in a fixed order and passes the same lastResort to each, so the first
        /// non-preferred find is kept across all of them.
        /// </summary>
        private static WrapperBase LoadSingleton()
        {
            string globalPath;
            WrapperSystem preferred;
            WrapperSystem avoid;

            GetGlobalSettings(out globalPath, out preferred, out avoid);

            LoaderCandidate lastResort = null;

            WrapperBase result;
            if ((result = LoadSingleton(ProbingLoader.Lookup.ByAppDomain, null, preferred, avoid, ref lastResort)) != null)
            {
                return result;
            }

            // When CommonCore is avoided, the GAC is tried right after the AppDomain. Otherwise it
            // comes last, after the file search, so the GAC is tried exactly once either way.
            if ((avoid & WrapperSystem.CommonCore) != 0)
            {
                if ((result = LoadSingleton(ProbingLoader.Lookup.ByGac, null, preferred, avoid, ref lastResort)) != null)
                {
                    return result;
                }
            }

            if ((result = LoadSingleton(ProbingLoader.Lookup.ByLoad, null, preferred, avoid, ref lastResort)) != null)
            {
                return result;
            }

            // Each existing search directory is probed by file, in the order returned by
            // GetAllSearchPaths.
            foreach (string current in GetAllSearchPaths(globalPath))
            {
                if ((result = LoadSingleton(ProbingLoader.Lookup.ByFile, current, preferred, avoid, ref lastResort)) != null)
                {
                    return result;
                }
            }

            if ((avoid & WrapperSystem.CommonCore) == 0)
            {
                if ((result = LoadSingleton(ProbingLoader.Lookup.ByGac, null, preferred, avoid, ref lastResort)) != null)
                {
                    return result;
                }
            }

            // If that wasn't possible, for instance because all versions to avoid and use only
            // the last resort to the rescue.
            if (lastResort != null)
            {
                try
                {
                    // The parked candidate is loaded with the names saved during probing. A
                    // failure here is swallowed and the search ends with null.
                    ProbingLoader.Load(lastResort.System, lastResort.Lookup, lastResort.BasePath, lastResort.Names);
                    switch (lastResort.System)
                    {
                        case WrapperSystem.CommonCore:
                            {
                                result = new CommonCore.CcWrapper();
                                break;
                            }

                        case WrapperSystem.Foundation:
                            {
                                result = new IO.IoWrapper();
                                break;
                            }
                    }

                    // Each of the four lookup kinds returns the wrapper built above, and any other
                    // value falls through to the null return.
                    switch (lastResort.Lookup)
                    {
                        case ProbingLoader.Lookup.ByAppDomain:
                            {
                                return result;
                            }

                        case ProbingLoader.Lookup.ByGac:
                            {
                                return result;
                            }

                        case ProbingLoader.Lookup.ByLoad:
                            {
                                return result;
                            }

                        case ProbingLoader.Lookup.ByFile:
                            {
                                return result;
                            }
                    }
                }
                catch
                {
                }
            }

            return null;
        }

    }
}
