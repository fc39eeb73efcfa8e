/*
 * Wraps a scan-statistics object of the data assembly's ScanStatistics type behind
 * IwScanStatistics, creating and accessing it only through reflection. The static LoadType first
 * loads the mass-spec writer's shared types. It then resolves the type, its parameterless
 * constructor and thirteen typed properties into static fields shared by all instances. It rejects
 * an assembly that lacks any of them, or whose type doesn't implement the writer's
 * scan-statistics-access interface. Each wrapper owns one underlying object. Every property
 * forwards get and set to that object through its cached PropertyInfo and logs while DebugMsg is
 * collecting. GetObject returns the object itself.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    class CcScanStatistics : IwScanStatistics
    {
        /// <summary>
        /// Set only after LoadType succeeds, so null means the handles aren't loaded yet; a failed
        /// load leaves it null and the next constructor call retries.
        /// </summary>
        private static Assembly m_asm;
        private static Type m_scanStatisticsType;
        private static ConstructorInfo m_ctor;
        /// <summary>
        /// Each handle is looked up by name and exact property type, so each getter's unboxing cast
        /// matches the boxed value GetValue returns.
        /// </summary>
        private static PropertyInfo m_basePeakIntensity;
        private static PropertyInfo m_basePeakMass;
        private static PropertyInfo m_cycleNumber;
        private static PropertyInfo m_highMass;
        private static PropertyInfo m_lowMass;
        private static PropertyInfo m_packetCount;
        private static PropertyInfo m_packetType;
        private static PropertyInfo m_scanEventNumber;
        private static PropertyInfo m_scanNumber;
        private static PropertyInfo m_scanType;
        private static PropertyInfo m_segmentNumber;
        private static PropertyInfo m_startTime;
        private static PropertyInfo m_tic;

        static internal void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Loads the writer's shared types first, because the interface check at the end reads
            // CcIMassSpecDeviceWriter.Type_IScanStatisticsAccess.
            CcIMassSpecDeviceWriter.LoadType(data, writer, reader);

            m_scanStatisticsType = data.GetAssemblyType(AssemblyHelper.NwDataName + ".Business.ScanStatistics");

            m_scanStatisticsType.GetMethods();
            m_scanStatisticsType.GetProperties();

            // An empty Type array asks for the public parameterless constructor.
            m_ctor = m_scanStatisticsType.GetConstructor(new Type[0]);

            // GetProperty(name, returnType) yields null when the property has another type. For
            // example, a float BasePeakIntensity is rejected here instead of failing later at the
            // (double) cast.
            m_basePeakIntensity = m_scanStatisticsType.GetProperty("BasePeakIntensity", typeof(double));

            m_basePeakMass = m_scanStatisticsType.GetProperty("BasePeakMass", typeof(double));

            m_cycleNumber = m_scanStatisticsType.GetProperty("CycleNumber", typeof(int));

            m_highMass = m_scanStatisticsType.GetProperty("HighMass", typeof(double));

            m_lowMass = m_scanStatisticsType.GetProperty("LowMass", typeof(double));

            m_packetCount = m_scanStatisticsType.GetProperty("PacketCount", typeof(int));

            m_packetType = m_scanStatisticsType.GetProperty("PacketType", typeof(int));

            m_scanEventNumber = m_scanStatisticsType.GetProperty("ScanEventNumber", typeof(int));

            m_scanNumber = m_scanStatisticsType.GetProperty("ScanNumber", typeof(int));

            // ScanType is the only string-typed property; the rest are double or int.
            m_scanType = m_scanStatisticsType.GetProperty("ScanType", typeof(string));

            m_segmentNumber = m_scanStatisticsType.GetProperty("SegmentNumber", typeof(int));

            m_startTime = m_scanStatisticsType.GetProperty("StartTime", typeof(double));

            m_tic = m_scanStatisticsType.GetProperty("TIC", typeof(double));

            // One missing member aborts the whole load with a ReflectionTypeLoadException naming
            // the assembly, so no wrapper is built over a partly resolved type.
            if (m_ctor == null || m_basePeakIntensity == null || m_basePeakMass == null || m_cycleNumber == null || m_highMass == null || m_lowMass == null || m_packetCount == null || m_packetType == null || m_scanEventNumber == null || m_scanNumber == null || m_scanType == null || m_segmentNumber == null || m_startTime == null || m_tic == null)
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of ScanStatistics from " + data.GetName());
            }

            // Ensures the object GetObject returns is an instance of the interface type held by
            // CcIMassSpecDeviceWriter.
            if (!CcIMassSpecDeviceWriter.Type_IScanStatisticsAccess.IsAssignableFrom(m_scanStatisticsType))
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], m_scanStatisticsType.FullName + " doesn't implement " + CcIMassSpecDeviceWriter.Type_IScanStatisticsAccess.FullName);
            }
        }

        /// <summary>
        /// Loads from the default data, writer and reader assemblies that AssemblyHelper supplies;
        /// once m_asm is set, later calls return at once.
        /// </summary>
        static internal void LoadType()
        {
            if (m_asm == null)
            {
                var asm = AssemblyHelper.NwDataAssembly;

                LoadType(asm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
                m_asm = asm;
            }
        }

        /// <summary>
        /// The underlying ScanStatistics instance: each wrapper holds its own, while the member
        /// handles are static and shared.
        /// </summary>
        private object m_scanStatistics;

        internal CcScanStatistics()
        {
            // Guarantees m_ctor is loaded before use; a load failure propagates out of this
            // constructor.
            LoadType();

            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating CcScanStatistics()");
            }

            // The new object starts with whatever defaults ScanStatistics gives its properties.
            m_scanStatistics = m_ctor.Invoke(null);
        }

        public double BasePeakIntensity
        {
            get
            {
                // GetValue returns the value boxed; the cast unboxes it. An exception thrown
                // inside the underlying getter arrives wrapped in a TargetInvocationException.
                var result = (double)m_basePeakIntensity.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    // string.Format uses the current culture, so 1234.5 logs as 1234,5 under a
                    // comma-decimal culture.
                    DebugMsg.Msg(string.Format("CcScanStatistics.BasePeakIntensity -> {0}", result));
                }

                return result;
            }
            set
            {
                // Setters log before writing, so the attempted value still appears in the log if
                // SetValue throws.
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.BasePeakIntensity = {0}", value));
                }

                // The double is boxed into the object argument; the trailing null means the
                // property takes no index.
                m_basePeakIntensity.SetValue(m_scanStatistics, value, null);
            }
        }

        public double BasePeakMass
        {
            get
            {
                var result = (double)m_basePeakMass.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.BasePeakMass -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.BasePeakMass = {0}", value));
                }

                m_basePeakMass.SetValue(m_scanStatistics, value, null);
            }
        }

        public int CycleNumber
        {
            get
            {
                // A boxed int unboxes only to int; the typeof(int) lookup in LoadType keeps this
                // cast valid.
                var result = (int)m_cycleNumber.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.CycleNumber -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.CycleNumber = {0}", value));
                }

                m_cycleNumber.SetValue(m_scanStatistics, value, null);
            }
        }

        public double HighMass
        {
            get
            {
                var result = (double)m_highMass.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.HighMass -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.HighMass = {0}", value));
                }

                // No ordering between LowMass and HighMass is checked here; each value passes
                // straight through.
                m_highMass.SetValue(m_scanStatistics, value, null);
            }
        }

        public double LowMass
        {
            get
            {
                var result = (double)m_lowMass.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.LowMass -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.LowMass = {0}", value));
                }

                m_lowMass.SetValue(m_scanStatistics, value, null);
            }
        }

        public int PacketCount
        {
            get
            {
                var result = (int)m_packetCount.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.PacketCount -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.PacketCount = {0}", value));
                }

                m_packetCount.SetValue(m_scanStatistics, value, null);
            }
        }

        public int PacketType
        {
            get
            {
                // Held as a plain int, so storing a SpectrumPacketType needs an explicit cast; for
                // example, FtCentroid becomes 20.
                var result = (int)m_packetType.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.PacketType -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.PacketType = {0}", value));
                }

                m_packetType.SetValue(m_scanStatistics, value, null);
            }
        }

        public int ScanEventNumber
        {
            get
            {
                var result = (int)m_scanEventNumber.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.ScanEventNumber -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.ScanEventNumber = {0}", value));
                }

                // No range check is made, so zero or negative numbers reach the underlying object
                // unchanged.
                m_scanEventNumber.SetValue(m_scanStatistics, value, null);
            }
        }

        public int ScanNumber
        {
            get
            {
                var result = (int)m_scanNumber.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.ScanNumber -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.ScanNumber = {0}", value));
                }

                m_scanNumber.SetValue(m_scanStatistics, value, null);
            }
        }

        public string ScanType
        {
            get
            {
                // A null string from the underlying object passes through, and string.Format logs
                // it as empty.
                var result = (string)m_scanType.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.ScanType -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.ScanType = {0}", value));
                }

                // Null is accepted and forwarded to SetValue as is.
                m_scanType.SetValue(m_scanStatistics, value, null);
            }
        }

        public int SegmentNumber
        {
            get
            {
                var result = (int)m_segmentNumber.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.SegmentNumber -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.SegmentNumber = {0}", value));
                }

                m_segmentNumber.SetValue(m_scanStatistics, value, null);
            }
        }

        public double StartTime
        {
            get
            {
                var result = (double)m_startTime.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.StartTime -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.StartTime = {0}", value));
                }

                // NaN or infinity is boxed and forwarded like any other double.
                m_startTime.SetValue(m_scanStatistics, value, null);
            }
        }

        public double TIC
        {
            get
            {
                var result = (double)m_tic.GetValue(m_scanStatistics, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.TIC -> {0}", result));
                }

                return result;
            }
            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcScanStatistics.TIC = {0}", value));
                }

                m_tic.SetValue(m_scanStatistics, value, null);
            }
        }

        /// <summary>
        /// Returns the same instance the setters write to, so values set through this wrapper are
        /// visible on it.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("CcScanStatistics content ACCESS");
            }

            return m_scanStatistics;
        }
    }
}
