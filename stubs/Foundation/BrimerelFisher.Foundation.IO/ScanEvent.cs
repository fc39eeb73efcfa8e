// Stand-in code, not the vendor's: the scan event and scan filter of the Foundation IO stand-in. The
// filter string is composed by stubs/Shared/FilterText.cs, shared with the CommonCore stand-in.
using System;
using System.Collections.Generic;
using BrimerelFisher.StandIn;

namespace BrimerelFisher.Foundation.IO
{
    public enum ActivationType
    {
        CollisionInducedDissociation = 0, MultiplePhotonDissociation = 1, ElectronCaptureDissociation = 2,
        PulsedQDissociation = 3, ElectronTransferDissociation = 4, HigherEnergyCollisionalDissociation = 5, Any = 6
    }

    public enum EnergyType { Valid = 0, Any = 1, NCE = 2, eV = 3 }

    public class Range
    {
        public Range(double low, double high)
        {
            Low = low;
            High = high;
        }

        public double Low { get; private set; }
        public double High { get; private set; }
    }

    /// <summary>
    /// The settings of a scan event. On/off settings keep their own numbers: most are On 0, Off 1,
    /// Any 2; ElectronCaptureDissociation and MultiplePhotonDissociation are On 0, Any 1, Off 2;
    /// Dependent, SfMultiplex, MultiStateActivation, SfParam_*, SupplementalActivation and Wideband
    /// are Off 0, On 1, Any 2. A new event has every setting Any (or no value), but IonizationMode
    /// 0 (electron ionization) and AccurateMass Off, as a new CommonCore stand-in event has.
    /// </summary>
    public class ScanEvent
    {
        private sealed class Reaction
        {
            internal double Mass, Energy, First, Last, Width, Offset;
            internal ActivationType Activation = ActivationType.Any;
            internal EnergyType EnergyValid = EnergyType.Any;
            internal bool Multiple, RangeValid;
        }

        private readonly List<double> m_calibrators = new List<double>();
        private readonly List<Range> m_ranges = new List<Range>();
        private readonly List<Range> m_sfRanges = new List<Range>();
        private readonly List<double> m_sfInfos = new List<double>();
        private readonly List<Reaction> m_reactions = new List<Reaction>();

        public ScanEvent()
        {
            AccurateMass = 2;
            CompensationVoltage = Corona = Dependent = ElectronTransferDissociation = Enhanced = FieldFreeRegion = 2;
            HigherEnergyCiD = Lock = SfMultiplex = MultiStateActivation = SfParam_A = SfParam_B = SfParam_F = 2;
            SfParam_K = SfParam_R = SfParam_V = PhotoIonization = Polarity = PulsedQDissociation = ScanData = 2;
            SectorScan = SourceFragmentation = SupplementalActivation = TurboScan = Ultra = Wideband = 2;
            ElectronCaptureDissociation = MultiplePhotonDissociation = Detector = 1;
            MassAnalyzer = 6;
            ScanMode = 5;
            ScanTypeIndex = -1;
            Name = "";
        }

        public int AccurateMass { get; set; }
        public int CompensationVoltage { get; set; }
        public int CompensationVoltType { get; set; }
        public int Corona { get; set; }
        public int Dependent { get; set; }
        public int Detector { get; set; }
        public double DetectorValue { get; set; }
        public int ElectronCaptureDissociation { get; set; }
        public double ElectronCaptureDissociationValue { get; set; }
        public int ElectronTransferDissociation { get; set; }
        public double ElectronTransferDissociationValue { get; set; }
        public int Enhanced { get; set; }
        public int FieldFreeRegion { get; set; }
        public int HigherEnergyCiD { get; set; }
        public double HigherEnergyCiDValue { get; set; }
        public int IonizationMode { get; set; }
        public bool IsCustom { get; set; }
        public bool IsValid { get; set; }
        public int Lock { get; set; }
        public int MassAnalyzer { get; set; }
        public int MSOrder { get; set; }
        public int MultiplePhotonDissociation { get; set; }
        public double MultiplePhotonDissociationValue { get; set; }
        public int SfMultiplex { get; set; }
        public int MultiStateActivation { get; set; }
        public string Name { get; set; }
        public int SfParam_A { get; set; }
        public int SfParam_B { get; set; }
        public int SfParam_F { get; set; }
        public int SfParam_K { get; set; }
        public int SfParam_R { get; set; }
        public int SfParam_V { get; set; }
        public int PhotoIonization { get; set; }
        public int Polarity { get; set; }
        public int PulsedQDissociation { get; set; }
        public double PulsedQDissociationValue { get; set; }
        public int ScanData { get; set; }
        public int ScanMode { get; set; }
        public int ScanTypeIndex { get; set; }
        public int SectorScan { get; set; }
        public int SourceFragmentation { get; set; }
        public int SourceFragmentationType { get; set; }
        public int SupplementalActivation { get; set; }
        public int TurboScan { get; set; }
        public int Ultra { get; set; }
        public int Wideband { get; set; }

        private static void Resize<T>(List<T> list, int count, Func<T> make)
        {
            if (count < list.Count)
                list.RemoveRange(Math.Max(0, count), list.Count - Math.Max(0, count));
            while (list.Count < count)
                list.Add(make());
        }

        private static bool Set<T>(List<T> list, int index, T value)
        {
            if (index < 0 || index >= list.Count)
                return false;
            list[index] = value;
            return true;
        }

        private bool SetReaction(int index, Action<Reaction> set)
        {
            if (index < 0 || index >= m_reactions.Count)
                return false;
            set(m_reactions[index]);
            return true;
        }

        public int MassCalibratorCount
        {
            get { return m_calibrators.Count; }
            set { Resize(m_calibrators, value, () => 0.0); }
        }

        public int MassRangeCount
        {
            get { return m_ranges.Count; }
            set { Resize(m_ranges, value, () => null); }
        }

        public int SourceFragmentationMassRangeCount
        {
            get { return m_sfRanges.Count; }
            set { Resize(m_sfRanges, value, () => null); }
        }

        public int SourceFragmentationInfoCount
        {
            get { return m_sfInfos.Count; }
            set { Resize(m_sfInfos, value, () => 0.0); }
        }

        public int MassCount
        {
            get { return m_reactions.Count; }
            set { Resize(m_reactions, value, () => new Reaction()); }
        }

        public bool SetMassCalibrator(int index, double value) { return Set(m_calibrators, index, value); }
        public double GetMassCalibrator(int index) { return index >= 0 && index < m_calibrators.Count ? m_calibrators[index] : 0.0; }
        public bool SetMassRange(int index, Range range) { return range != null && Set(m_ranges, index, range); }
        public bool SetSourceFragmentationMassRange(int index, Range range) { return range != null && Set(m_sfRanges, index, range); }
        public bool SetSourceFragmentationInfo(int index, double value) { return Set(m_sfInfos, index, value); }
        public bool SetMass(int index, double value) { return SetReaction(index, r => r.Mass = value); }
        public bool SetEnergy(int index, double value) { return SetReaction(index, r => r.Energy = value); }
        public bool SetEnergyValid(int index, EnergyType value) { return SetReaction(index, r => r.EnergyValid = value); }
        public bool SetActivation(int index, ActivationType value) { return SetReaction(index, r => r.Activation = value); }
        public bool SetIsolationWidth(int index, double value) { return SetReaction(index, r => r.Width = value); }
        public bool SetIsolationWidthOffset(int index, double value) { return SetReaction(index, r => r.Offset = value); }
        public bool SetFirstPrecursorMass(int index, double value) { return SetReaction(index, r => r.First = value); }
        public bool SetLastPrecursorMass(int index, double value) { return SetReaction(index, r => r.Last = value); }
        public bool SetIsMultipleActivation(int index, bool value) { return SetReaction(index, r => r.Multiple = value); }
        public bool SetPrecursorRangeValidity(int index, bool value) { return SetReaction(index, r => r.RangeValid = value); }

        /// <summary>
        /// The settings in the shared filter composer's terms (On 0, Off 1, Any 2 for switches).
        /// </summary>
        internal FilterText ToFilterText()
        {
            var f = new FilterText
            {
                MassAnalyzer = MassAnalyzer, Polarity = Polarity, ScanData = ScanData, IonizationMode = IonizationMode,
                ScanMode = ScanMode, MSOrder = MSOrder
            };
            Func<int, int> onAnyOff = v => v == 1 ? 2 : v == 2 ? 1 : v;
            Func<int, int> offOnAny = v => v == 0 ? 1 : v == 1 ? 0 : v;
            f.SetSwitch("CompensationVoltage", CompensationVoltage);
            f.SetSwitch("Corona", Corona);
            f.SetSwitch("Dependent", offOnAny(Dependent));
            f.SetSwitch("ElectronCaptureDissociation", onAnyOff(ElectronCaptureDissociation));
            f.SetSwitch("ElectronTransferDissociation", ElectronTransferDissociation);
            f.SetSwitch("Enhanced", Enhanced);
            f.SetSwitch("HigherEnergyCiD", HigherEnergyCiD);
            f.SetSwitch("Lock", Lock);
            f.SetSwitch("MultiplePhotonDissociation", onAnyOff(MultiplePhotonDissociation));
            f.SetSwitch("Multiplex", offOnAny(SfMultiplex));
            f.SetSwitch("MultiStateActivation", offOnAny(MultiStateActivation));
            f.SetSwitch("ParamA", offOnAny(SfParam_A));
            f.SetSwitch("ParamB", offOnAny(SfParam_B));
            f.SetSwitch("ParamF", offOnAny(SfParam_F));
            f.SetSwitch("ParamR", offOnAny(SfParam_R));
            f.SetSwitch("ParamV", offOnAny(SfParam_V));
            f.SetSwitch("PhotoIonization", PhotoIonization);
            f.SetSwitch("PulsedQDissociation", PulsedQDissociation);
            f.SetSwitch("SourceFragmentation", SourceFragmentation);
            f.SetSwitch("SupplementalActivation", offOnAny(SupplementalActivation));
            f.SetSwitch("TurboScan", TurboScan);
            f.SetSwitch("Ultra", Ultra);
            f.SetSwitch("Wideband", offOnAny(Wideband));
            foreach (Reaction r in m_reactions)
                f.AddReaction(r.Mass, (int)r.Activation, r.Energy, r.EnergyValid == EnergyType.Valid || r.EnergyValid == EnergyType.NCE);
            foreach (Range r in m_ranges)
            {
                if (r != null)
                    f.AddRange(r.Low, r.High);
            }
            return f;
        }
    }

    /// <summary>
    /// The filter string of a scan event.
    /// </summary>
    public class ScanFilter
    {
        private string m_text = "";

        public bool ScanEventToFilter(ScanEvent scanEvent)
        {
            if (scanEvent == null)
                return false;
            m_text = scanEvent.ToFilterText().Compose(4, 2);
            return true;
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}
