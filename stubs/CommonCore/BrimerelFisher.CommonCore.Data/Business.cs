// Stand-in code, not the vendor's: the data objects of the CommonCore data stand-in. They hold what
// they are given; Lines() gives their text for the stand-in raw file (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.StandIn;

[assembly: InternalsVisibleTo("BrimerelFisher.CommonCore.RawFileWriter, PublicKey=" + BrimerelFisher.CommonCore.Data.Business.Text.Key)]
[assembly: InternalsVisibleTo("BrimerelFisher.CommonCore.RawFileReader, PublicKey=" + BrimerelFisher.CommonCore.Data.Business.Text.Key)]

namespace BrimerelFisher.CommonCore.Data.Business
{
    internal static class Text
    {
        internal const string Key = "00240000048000009400000006020000002400005253413100040000010001002321b8552f98b01622ddc4f57ba6a83204b26ec094ac1ddfca26f4aca862ab8264a49361e55a62885b3561a2a598272d0dbdfc5a4c3d49cbc4701862fd7baced8de40640712e306116787ce1a14b151169b3642ff58b3c99de8deb13b320942e6ec97741e7db1b56d243e41f59df99d8eaac79124cbc29aba59fe99c099ca7a1";

        internal static string N(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static string N(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static string J(string[] values)
        {
            return values == null ? "" : string.Join("|", values);
        }
    }

    public class AnalogScanIndex : IAnalogScanIndex
    {
        public int NumberOfChannels { get; set; }
        public double StartTime { get; set; }
        public double TIC { get; set; }
    }

    public class FileHeader : IFileHeaderUpdate
    {
        public string WhoCreatedId { get; set; }
        public string WhoCreatedLogon { get; set; }
        public string FileDescription { get; set; }
    }

    public class HeaderItem : IHeaderItem
    {
        internal readonly string Label;
        internal readonly GenericDataTypes DataType;
        internal readonly int StringLengthOrPrecision;
        internal readonly bool IsScientificNotation;

        public HeaderItem(string label, GenericDataTypes dataType, int stringLengthOrPrecision, bool isScientificNotation)
        {
            Label = label;
            DataType = dataType;
            StringLengthOrPrecision = stringLengthOrPrecision;
            IsScientificNotation = isScientificNotation;
        }

        internal static string Layout(IHeaderItem[] items)
        {
            if (items == null)
                return "(none)";
            var parts = new List<string>();
            foreach (HeaderItem item in items)
                parts.Add(item.Label + ":" + item.DataType + ":" + item.StringLengthOrPrecision + (item.IsScientificNotation ? ":sci" : ""));
            return string.Join("|", parts.ToArray());
        }
    }

    public class InstrumentData : IInstrumentDataAccess
    {
        public string Name { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string[] ChannelLabels { get; set; }
        public DataUnits Units { get; set; }
        public string Flags { get; set; }
        public string AxisLabelX { get; set; }
        public string AxisLabelY { get; set; }
        public bool IsValid { get; set; }

        internal string Line()
        {
            return string.Format("Name={0}; Model={1}; SerialNumber={2}; SoftwareVersion={3}; HardwareVersion={4}; " +
                "ChannelLabels={5}; Units={6}; Flags={7}; AxisLabelX={8}; AxisLabelY={9}; IsValid={10}", Name, Model,
                SerialNumber, SoftwareVersion, HardwareVersion, Text.J(ChannelLabels), Units, Flags, AxisLabelX, AxisLabelY, IsValid);
        }
    }

    public class MassSpecGenericHeaders : IMassSpecGenericHeaders
    {
        public IHeaderItem[] TuneHeader { get; set; }
        public IHeaderItem[] TrailerExtraHeader { get; set; }
        public IHeaderItem[] StatusLogHeader { get; set; }
    }

    public class MassSpecRunHeaderInfo : IMassSpecRunHeaderInfo
    {
        public string Comment1 { get; set; }
        public string Comment2 { get; set; }
        public double ExpectedRunTime { get; set; }
        public double MassResolution { get; set; }
        public int Precision { get; set; }
    }

    public class MsReaction : IReaction
    {
        public MsReaction()
        {
            ActivationType = ActivationType.Any;
        }

        public ActivationType ActivationType { get; set; }
        public double CollisionEnergy { get; set; }
        public bool CollisionEnergyValid { get; set; }
        public double FirstPrecursorMass { get; set; }
        public double IsolationWidth { get; set; }
        public double IsolationWidthOffset { get; set; }
        public double LastPrecursorMass { get; set; }
        public bool MultipleActivation { get; set; }
        public double PrecursorMass { get; set; }
        public bool PrecursorRangeIsValid { get; set; }
    }

    public class MsStage
    {
        internal readonly List<IReaction> Reactions;

        public MsStage(List<IReaction> reactions)
        {
            Reactions = new List<IReaction>(reactions);
        }
    }

    public class Range
    {
        internal readonly double Low, High;

        public Range(double low, double high)
        {
            Low = low;
            High = high;
        }
    }

    public class SampleInformation : ISampleInformation
    {
        public SampleInformation()
        {
            UserText = new[] { "", "", "", "", "" };
        }

        public string Barcode { get; set; }
        public string Comment { get; set; }
        public string InstrumentMethodFile { get; set; }
        public string Path { get; set; }
        public string RawFileName { get; set; }
        public int RowNumber { get; set; }
        public string SampleId { get; set; }
        public string SampleName { get; set; }
        public SampleType SampleType { get; set; }
        public string[] UserText { get; internal set; }

        /// <summary>
        /// The keys of the sequence format (stubs/Shared/SequenceText.cs), so a row reads back as it is.
        /// </summary>
        internal string[] Lines()
        {
            return new[]
            {
                "SampleType=" + SampleType, "SampleName=" + SampleName, "SampleId=" + SampleId, "Path=" + Path,
                "RawFileName=" + RawFileName, "InstrumentMethodFile=" + InstrumentMethodFile, "Barcode=" + Barcode,
                "Comment=" + Comment, "RowNumber=" + RowNumber, "UserText=" + Text.J(UserText)
            };
        }
    }

    public class ScanEventBuilder : IScanEvent
    {
        private readonly List<double> m_compensationVoltages = new List<double>();
        private readonly List<double> m_massCalibrators = new List<double>();
        private readonly List<Range> m_massRanges = new List<Range>();
        private readonly List<MsStage> m_stages = new List<MsStage>();
        private readonly List<Range> m_sourceFragmentationRanges = new List<Range>();
        private readonly List<double> m_sourceFragmentationValues = new List<double>();

        public ScanEventBuilder()
        {
            foreach (var p in GetType().GetProperties())
                if (p.PropertyType == typeof(TriState))
                    p.SetValue(this, TriState.Any, null);
            AccurateMass = EventAccurateMass.Off;
            CompensationVoltType = CompensationVoltageType.Any;
            Detector = DetectorType.Any;
            FieldFreeRegion = FieldFreeRegionType.Any;
            MassAnalyzer = MassAnalyzerType.Any;
            MSOrder = MSOrderType.Any;
            Polarity = PolarityType.Any;
            ScanData = ScanDataType.Any;
            ScanMode = ScanModeType.Any;
            SectorScan = SectorScanType.Any;
            SourceFragmentationType = SourceFragmentationValueType.Any;
        }

        public EventAccurateMass AccurateMass { get; set; }
        public TriState CompensationVoltage { get; set; }
        public CompensationVoltageType CompensationVoltType { get; set; }
        public TriState Corona { get; set; }
        public TriState Dependent { get; set; }
        public DetectorType Detector { get; set; }
        public double DetectorValue { get; set; }
        public TriState ElectronCaptureDissociation { get; set; }
        public double ElectronCaptureDissociationValue { get; set; }
        public TriState ElectronTransferDissociation { get; set; }
        public double ElectronTransferDissociationValue { get; set; }
        public TriState Enhanced { get; set; }
        public FieldFreeRegionType FieldFreeRegion { get; set; }
        public TriState HigherEnergyCiD { get; set; }
        public double HigherEnergyCiDValue { get; set; }
        public IonizationModeType IonizationMode { get; set; }
        public bool IsCustom { get; set; }
        public TriState Lock { get; set; }
        public MassAnalyzerType MassAnalyzer { get; set; }
        public MSOrderType MSOrder { get; set; }
        public TriState MultiNotch { get; set; }
        public TriState MultiplePhotonDissociation { get; set; }
        public double MultiplePhotonDissociationValue { get; set; }
        public TriState Multiplex { get; set; }
        public TriState MultiStateActivation { get; set; }
        public string Name { get; set; }
        public TriState ParamA { get; set; }
        public TriState ParamB { get; set; }
        public TriState ParamF { get; set; }
        public TriState ParamR { get; set; }
        public TriState ParamV { get; set; }
        public TriState PhotoIonization { get; set; }
        public PolarityType Polarity { get; set; }
        public TriState PulsedQDissociation { get; set; }
        public double PulsedQDissociationValue { get; set; }
        public ScanDataType ScanData { get; set; }
        public ScanModeType ScanMode { get; set; }
        public long ScanTypeIndex { get; set; }
        public SectorScanType SectorScan { get; set; }
        public TriState SourceFragmentation { get; set; }
        public SourceFragmentationValueType SourceFragmentationType { get; set; }
        public TriState SupplementalActivation { get; set; }
        public TriState TurboScan { get; set; }
        public TriState Ultra { get; set; }
        public TriState Wideband { get; set; }

        public int MassRangeCount
        {
            get { return m_massRanges.Count; }
        }

        /// <summary>
        /// Valid when every mass range runs upwards and an MSn order has n-1 stages.
        /// </summary>
        public bool IsValid
        {
            get
            {
                foreach (Range r in m_massRanges)
                    if (r.Low > r.High)
                        return false;
                return (int)MSOrder < 2 || m_stages.Count == (int)MSOrder - 1;
            }
        }

        public void AddCompensationVoltageValue(double value)
        {
            m_compensationVoltages.Add(value);
        }

        public void AddMassCalibrator(double value)
        {
            m_massCalibrators.Add(value);
        }

        public void AddMassCalibrators(IEnumerable<double> values)
        {
            m_massCalibrators.AddRange(values);
        }

        public double GetMassCalibrator(int index)
        {
            return m_massCalibrators[index];
        }

        public void AddMassRange(Range range)
        {
            m_massRanges.Add(range);
        }

        public void AddMassRanges(IEnumerable<Range> ranges)
        {
            m_massRanges.AddRange(ranges);
        }

        public void AddMsStage(MsStage stage)
        {
            m_stages.Add(stage);
        }

        public void AddMsStages(IEnumerable<MsStage> stages)
        {
            m_stages.AddRange(stages);
        }

        public void AddSourceFragmentationMassRange(Range range)
        {
            m_sourceFragmentationRanges.Add(range);
        }

        public void AddSourceFragmentationValue(double value)
        {
            m_sourceFragmentationValues.Add(value);
        }

        /// <summary>
        /// The settings that make up the filter string (stubs/Shared/FilterText.cs), taken now.
        /// </summary>
        internal FilterText ToFilter()
        {
            var f = new FilterText
            {
                MassAnalyzer = (int)MassAnalyzer, Polarity = (int)Polarity, ScanData = (int)ScanData,
                IonizationMode = (int)IonizationMode, ScanMode = (int)ScanMode, MSOrder = (int)MSOrder
            };
            foreach (string name in FilterText.SwitchNames)
                f.SetSwitch(name, (int)GetType().GetProperty(name).GetValue(this, null));
            foreach (MsStage stage in m_stages)
                foreach (MsReaction r in stage.Reactions)
                    f.AddReaction(r.PrecursorMass, (int)r.ActivationType, r.CollisionEnergy, r.CollisionEnergyValid);
            foreach (Range r in m_massRanges)
                f.AddRange(r.Low, r.High);
            return f;
        }
    }

    public class ScanEventsBuilder : IScanEvents
    {
        internal readonly List<IScanEvent[]> Segments = new List<IScanEvent[]>();

        public void AddSegment(IEnumerable<IScanEvent> events)
        {
            Segments.Add(new List<IScanEvent>(events).ToArray());
        }
    }

    public class ScanStatistics : IScanStatisticsAccess
    {
        public double BasePeakIntensity { get; set; }
        public double BasePeakMass { get; set; }
        public int CycleNumber { get; set; }
        public double HighMass { get; set; }
        public double LowMass { get; set; }
        public int PacketCount { get; set; }
        public int PacketType { get; set; }
        public int ScanEventNumber { get; set; }
        public int ScanNumber { get; set; }
        public string ScanType { get; set; }
        public int SegmentNumber { get; set; }
        public double StartTime { get; set; }
        public double TIC { get; set; }

        internal string Line()
        {
            return string.Format("ScanNumber={0}; StartTime={1}; TIC={2}; BasePeakMass={3}; BasePeakIntensity={4}; " +
                "LowMass={5}; HighMass={6}; PacketCount={7}; PacketType={8}; ScanEventNumber={9}; SegmentNumber={10}; " +
                "CycleNumber={11}; ScanType={12}", ScanNumber, Text.N(StartTime), Text.N(TIC), Text.N(BasePeakMass),
                Text.N(BasePeakIntensity), Text.N(LowMass), Text.N(HighMass), PacketCount, PacketType, ScanEventNumber,
                SegmentNumber, CycleNumber, ScanType);
        }
    }
}
