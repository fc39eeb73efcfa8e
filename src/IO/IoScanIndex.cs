/*
 * Exposes a library ScanIndex object as IwScanStatistics by forwarding each property to the
 * matching library property. The PropertyInfo lookups for this are cached in static fields. The
 * first constructor call loads those lookups once for the library assembly, and every instance
 * then creates its own ScanIndex and reads and writes it by reflection. ScanTypeIndex packs a
 * segment number in its upper 16 bits and a scan event number in its lower 16 bits, with -1
 * meaning neither is set; ScanEventNumber and SegmentNumber split and rebuild it. Dispose forwards
 * to the library's Dispose only on the explicit path.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoScanIndex : IDisposable, IwScanStatistics
    {
        /// <summary>
        /// Records which assembly the lookups came from; it is set only after a successful
        /// LoadType(Assembly), so it also serves as the loaded flag.
        /// </summary>
        private static Assembly m_asm = null;
        private static Type m_scanIndexType = null;
        /// <summary>
        /// Checked for existence during loading, while the instance itself is created through
        /// AssemblyHelper.CreateAssemblyTypeObject with an empty signature.
        /// </summary>
        private static ConstructorInfo m_ctor = null;
        private static PropertyInfo m_basePeakIntensity = null;
        private static PropertyInfo m_basePeakMass = null;
        private static PropertyInfo m_cycleNumber = null;
        private static PropertyInfo m_highMass = null;
        private static PropertyInfo m_lowMass = null;
        private static PropertyInfo m_numberPackets = null;
        private static PropertyInfo m_packetType = null;
        private static PropertyInfo m_scanTypeIndex = null;
        private static PropertyInfo m_scanNumber = null;
        private static PropertyInfo m_startTime = null;
        private static PropertyInfo m_tic = null;
        private static MethodInfo m_methodDispose = null;
        /// <summary>
        /// The wrapped library ScanIndex; it becomes null after Dispose, so any property access
        /// after that raises TargetException from reflection.
        /// </summary>
        private object m_internScanIndex = null;


        internal IoScanIndex()
        {
            // Loads the reflected members before first use; the static fields stay null until this
            // succeeds.
            LoadType();
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating IoScanIndex()");
            }
            m_internScanIndex = AssemblyHelper.CreateAssemblyTypeObject(m_scanIndexType, new Type[] { }, null);
        }


        /// <summary>
        /// Runs only if Dispose() was never called, because Dispose() suppresses finalization.
        /// </summary>
        ~IoScanIndex()
        {
            Dispose(false);
        }
        /// <summary>
        /// Drops the reference; an explicit Dispose also invokes the library's Dispose method, the
        /// finalizer path does not.
        /// </summary>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoScanIndex.Dispose");
            }
            // The library Dispose runs only on the explicit path and only while the object is
            // still held, so a second Dispose() call does nothing beyond logging.
            if (m_internScanIndex != null && disposeEvenManagedStuff)
            {
                m_methodDispose.Invoke(m_internScanIndex, null);
            }
            m_internScanIndex = null;
        }
        public virtual void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the raw library ScanIndex so that other reflected calls can receive it as an
        /// argument; it is null after Dispose.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoScanIndex FOUNDATION ACCESS");
            }
            return m_internScanIndex;
        }

        public double LowMass
        {
            get
            {
                // Each getter unboxes the reflected value to the declared type, so the library
                // property must return exactly that type; LoadType enforces this by matching the
                // return type for every property except PacketType.
                double lowMass = (double)m_lowMass.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.LowMass -> {0}", lowMass));
                }
                return lowMass;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.LowMass = {0}", value));
                }
                // Setters log before writing, so a value that the library rejects still appears in
                // the debug log.
                m_lowMass.SetValue(m_internScanIndex, value, null);
            }
        }

        public double HighMass
        {
            get
            {
                double highMass = (double)m_highMass.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.HighMass -> {0}", highMass));
                }
                return highMass;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.HighMass = {0}", value));
                }
                m_highMass.SetValue(m_internScanIndex, value, null);
            }
        }

        public double BasePeakIntensity
        {
            get
            {
                double basePeakIntensity = (double)m_basePeakIntensity.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.BasePeakIntensity -> {0}", basePeakIntensity));
                }
                return basePeakIntensity;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.BasePeakIntensity = {0}", value));
                }
                m_basePeakIntensity.SetValue(m_internScanIndex, value, null);
            }
        }

        public double StartTime
        {
            get
            {
                double startTime = (double)m_startTime.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.StartTime -> {0}", startTime));
                }
                return startTime;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.StartTime = {0}", value));
                }
                m_startTime.SetValue(m_internScanIndex, value, null);
            }
        }

        public double BasePeakMass
        {
            get
            {
                double basePeakMass = (double)m_basePeakMass.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.BasePeakMass -> {0}", basePeakMass));
                }
                return basePeakMass;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.BasePeakMass = {0}", value));
                }
                m_basePeakMass.SetValue(m_internScanIndex, value, null);
            }
        }

        public double TIC
        {
            get
            {
                double tic = (double)m_tic.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.TIC -> {0}", tic));
                }
                return tic;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.TIC = {0}", value));
                }
                m_tic.SetValue(m_internScanIndex, value, null);
            }
        }

        /// <summary>
        /// Unlike the other properties, this one is found by name alone, so the (int) unboxing
        /// accepts only a boxed int or an enum whose underlying type is int; anything else throws
        /// InvalidCastException here.
        /// </summary>
        public int PacketType
        {
            get
            {
                int packetType = (int) m_packetType.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.PacketType -> {0}", packetType));
                }
                return packetType;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.PacketType = {0}", value));
                }
                m_packetType.SetValue(m_internScanIndex, value, null);
            }
        }

        public int ScanNumber
        {
            get
            {
                int scanNumber = (int)m_scanNumber.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.ScanNumber -> {0}", scanNumber));
                }
                return scanNumber;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.ScanNumber = {0}", value));
                }
                m_scanNumber.SetValue(m_internScanIndex, value, null);
            }
        }

        public int CycleNumber
        {
            get
            {
                int cycleNumber = (int)m_cycleNumber.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.CycleNumber -> {0}", cycleNumber));
                }
                return cycleNumber;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.CycleNumber = {0}", value));
                }
                m_cycleNumber.SetValue(m_internScanIndex, value, null);
            }
        }

        public int ScanTypeIndex
        {
            get
            {
                int scanTypeIndex = (int)m_scanTypeIndex.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.ScanTypeIndex -> {0}", scanTypeIndex));
                }
                return scanTypeIndex;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.ScanTypeIndex = {0}", value));
                }
                m_scanTypeIndex.SetValue(m_internScanIndex, value, null);
            }
        }
        /// <summary>
        /// Maps to the library property named NumberPackets.
        /// </summary>
        public int PacketCount
        {
            get
            {
                int packetCount = (int)m_numberPackets.GetValue(m_internScanIndex, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.PacketCount -> {0}", packetCount));
                }
                return packetCount;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(String.Format("IoScanIndex.PacketCount = {0}", value));
                }
                m_numberPackets.SetValue(m_internScanIndex, value, null);
            }
        }

        /// <summary>
        /// Reads the lower 16 bits of ScanTypeIndex, or -1 when ScanTypeIndex is -1. Example:
        /// 0x00030005 gives event 5.
        /// </summary>
        public int ScanEventNumber
        {
            get
            {
                // Reads the packed value through the ScanTypeIndex property, so each call costs
                // one reflected get and logs it.
                int sti = ScanTypeIndex;
                if (sti == -1)
                {
                    return -1;
                }
                return sti & 0xFFFF;
            }
            set
            {
                // Setting -1 clears the whole packed value, so the segment number is lost as well.
                if (value == -1)
                {
                    ScanTypeIndex = -1;
                    return;
                }
                int sti = ScanTypeIndex;
                // When nothing is set yet, the value is stored as it is, so a value below 0x10000
                // leaves segment 0, while a larger one such as 0x10005 reads back as segment 1,
                // event 5.
                if (sti == -1)
                {
                    ScanTypeIndex = value;
                    return;
                }
                // Replaces the event bits and keeps bits 16 to 30 of the existing value, clearing
                // bit 31. Example: 0x00030005 with value 9 gives 0x00030009.
                ScanTypeIndex = (sti & 0x7FFF0000) | (value & 0xFFFF);
            }
        }

        /// <summary>
        /// Reads the upper bits of ScanTypeIndex with an arithmetic shift, or returns -1 when the
        /// whole value is -1. Example: 0x00030005 gives segment 3.
        /// </summary>
        public int SegmentNumber
        {
            get
            {
                int sti = ScanTypeIndex;
                if (sti == -1)
                {
                    return -1;
                }
                return sti >> 16;
            }
            set
            {
                if (value == -1)
                {
                    // As in ScanEventNumber, -1 resets both halves.
                    ScanTypeIndex = -1;
                    return;
                }
                int sti = ScanTypeIndex;
                if (sti == -1)
                {
                    // Starts a fresh packed value with event 0. Example: value 2 gives 0x00020000.
                    ScanTypeIndex = value << 16;
                    return;
                }
                // Keeps the low 16 bits of the event, as ScanEventNumber reads them back.
                // Example: sti 0x00030005 with value 2 gives 0x00020005.
                ScanTypeIndex = (sti & 0xFFFF) | (value << 16);
            }
        }

        /// <summary>
        /// Kept only in this wrapper; no library property backs it.
        /// </summary>
        public string ScanType
        {
            get;
            set;
        }

        /// <summary>
        /// Resolves the ScanIndex type and caches its constructor, eleven properties and Dispose.
        /// If any lookup returns null, it throws ReflectionTypeLoadException naming the assembly,
        /// leaving the earlier fields assigned and m_asm untouched.
        /// </summary>
        internal static void LoadType(Assembly asm)
        {
            m_scanIndexType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ScanIndex");
            m_scanIndexType.GetMethods();
            m_scanIndexType.GetProperties();
            m_ctor = m_scanIndexType.GetConstructor(new Type[] { });
            // Passing the return type makes GetProperty match on both name and type, so a library
            // property with the same name but another type yields null and fails the check below.
            m_basePeakIntensity = m_scanIndexType.GetProperty("BasePeakIntensity", typeof(double));
            m_basePeakMass = m_scanIndexType.GetProperty("BasePeakMass", typeof(double));
            m_cycleNumber = m_scanIndexType.GetProperty("CycleNumber", typeof(int));
            m_highMass = m_scanIndexType.GetProperty("HighMass", typeof(double));
            m_lowMass = m_scanIndexType.GetProperty("LowMass", typeof(double));
            m_numberPackets = m_scanIndexType.GetProperty("NumberPackets", typeof(int));
            m_packetType = m_scanIndexType.GetProperty("PacketType");
            m_scanTypeIndex = m_scanIndexType.GetProperty("ScanTypeIndex", typeof(int));
            m_scanNumber = m_scanIndexType.GetProperty("ScanNumber", typeof(int));
            m_startTime = m_scanIndexType.GetProperty("StartTime", typeof(double));
            m_tic = m_scanIndexType.GetProperty("TIC", typeof(double));
            // GetMethod by name alone throws AmbiguousMatchException if the type has more than one
            // public Dispose overload.
            m_methodDispose = m_scanIndexType.GetMethod("Dispose");

            if (m_ctor == null || m_basePeakIntensity == null || m_basePeakMass == null || m_cycleNumber == null || m_highMass == null || m_lowMass == null || m_numberPackets == null ||
                m_packetType == null || m_scanTypeIndex == null || m_scanNumber == null || m_startTime == null || m_tic == null || m_methodDispose == null)
            {
                throw new System.Reflection.ReflectionTypeLoadException(new Type[] { }, new Exception[] { },
                    "Error loading all properties of ScanIndex from " + asm.GetName());
            }
        }

        /// <summary>
        /// Loads against AssemblyHelper.IoAssembly on the first call only; a throw leaves m_asm
        /// null, so the next call tries again.
        /// </summary>
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.IoAssembly;
                LoadType(asm);
                m_asm = asm;
            }
        }
    }
}
