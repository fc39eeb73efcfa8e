// Stand-in code, not the vendor's: composes the filter string of a scan event from plain values, so
// that the CommonCore and the Foundation stand-ins give the same string for the same settings.
// Compiled into each stand-in as a linked file; uses mscorlib only.
//
// API (all enum values are the numbers of the project's own enums in src/*.cs):
//   var f = new FilterText();              // everything starts as Any / left out
//   f.MassAnalyzer   = n;  // MassAnalyzerType: 0 ITMS .. 5 Sector, 6 Any
//   f.Polarity       = n;  // PolarityType: 0 Negative, 1 Positive, 2 Any
//   f.ScanData       = n;  // ScanDataType: 0 Centroid, 1 Profile, 2 Any
//   f.IonizationMode = n;  // IonizationModeType: 0 ElectronIonization .. 8 Tdip; -1 (start value) = left out
//   f.ScanMode       = n;  // ScanModeType: 0 Full .. 4 Crm, 5 Any, 6 Q1Ms, 7 Q3Ms
//   f.MSOrder        = n;  // MSOrderType: -3 Ng, -2 Nl, -1 Par, 0 Any, 1 Ms .. 10 Ms10
//   f.SetSwitch(name, n);  // a TriState setting (0 On, 1 Off, 2 Any) by its IwScanEventBuilder property
//                          // name, one of SwitchNames; an unknown name throws ArgumentException
//   f.AddReaction(precursorMass, activation, energy, energyValid);  // ActivationType: 0 CID .. 5 HCD, 6 Any
//   f.AddRange(low, high); // a mass range, in the order given
//   string s = f.Compose(4, 2);  // mass precision, energy precision (both stand-ins use 4 and 2)
//
// The string: analyzer, polarity (+ or -), data type (c or p), ionization, each switch that is On
// (its name in lower case) or Off (the same with a leading !) in the order of SwitchNames, scan
// mode, MS order with one precursor@activationEnergy per reaction, then the ranges in brackets.
// Parts left Any are left out. Example:
//   FTMS + p ESI dependent !lock Full ms2 500.1235@hcd35.00 [100.0000-1000.0000]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BrimerelFisher.StandIn
{
    internal sealed class FilterText
    {
        internal static readonly string[] SwitchNames =
        {
            "CompensationVoltage", "Corona", "Dependent", "ElectronCaptureDissociation",
            "ElectronTransferDissociation", "Enhanced", "HigherEnergyCiD", "Lock", "MultiNotch",
            "MultiplePhotonDissociation", "Multiplex", "MultiStateActivation", "ParamA", "ParamB", "ParamF",
            "ParamR", "ParamV", "PhotoIonization", "PulsedQDissociation", "SourceFragmentation",
            "SupplementalActivation", "TurboScan", "Ultra", "Wideband"
        };

        private static readonly string[] Analyzers = { "ITMS", "TQMS", "SQMS", "TOFMS", "FTMS", "Sector" };
        private static readonly string[] Polarities = { "-", "+" };
        private static readonly string[] DataTypes = { "c", "p" };
        private static readonly string[] Ionizations = { "EI", "CI", "FAB", "ESI", "APCI", "TSP", "SALDI", "DESI", "TDIP" };
        private static readonly string[] ScanModes = { "Full", "Zoom", "SIM", "SRM", "CRM", null, "Q1MS", "Q3MS" };
        private static readonly string[] Activations = { "cid", "mpd", "ecd", "pqd", "etd", "hcd" };

        internal int MassAnalyzer = 6, Polarity = 2, ScanData = 2, IonizationMode = -1, ScanMode = 5, MSOrder = 0;

        private readonly int[] m_switches = new int[SwitchNames.Length];
        private readonly List<object[]> m_reactions = new List<object[]>();
        private readonly List<double[]> m_ranges = new List<double[]>();

        internal FilterText()
        {
            for (int i = 0; i < m_switches.Length; i++)
                m_switches[i] = 2;
        }

        internal void SetSwitch(string name, int triState)
        {
            int index = Array.IndexOf(SwitchNames, name);
            if (index < 0)
                throw new ArgumentException("not a filter switch: " + name, "name");
            m_switches[index] = triState;
        }

        internal void AddReaction(double precursorMass, int activation, double energy, bool energyValid)
        {
            m_reactions.Add(new object[] { precursorMass, activation, energy, energyValid });
        }

        internal void AddRange(double low, double high)
        {
            m_ranges.Add(new[] { low, high });
        }

        internal string Compose(int massPrecision, int energyPrecision)
        {
            string mass = "F" + Math.Max(0, massPrecision), energy = "F" + Math.Max(0, energyPrecision);
            var parts = new List<string>();
            Add(parts, Analyzers, MassAnalyzer);
            Add(parts, Polarities, Polarity);
            Add(parts, DataTypes, ScanData);
            Add(parts, Ionizations, IonizationMode);
            for (int i = 0; i < SwitchNames.Length; i++)
            {
                if (m_switches[i] == 0 || m_switches[i] == 1)
                    parts.Add((m_switches[i] == 1 ? "!" : "") + SwitchNames[i].ToLowerInvariant());
            }
            Add(parts, ScanModes, ScanMode);
            if (MSOrder != 0)
                parts.Add(MSOrder == -3 ? "ng" : MSOrder == -2 ? "nl" : MSOrder == -1 ? "par" : MSOrder == 1 ? "ms" : "ms" + MSOrder);
            foreach (object[] r in m_reactions)
            {
                var text = new StringBuilder(((double)r[0]).ToString(mass, CultureInfo.InvariantCulture));
                int activation = (int)r[1];
                if (activation >= 0 && activation < Activations.Length)
                    text.Append('@').Append(Activations[activation]);
                if ((bool)r[3])
                    text.Append(activation >= 0 && activation < Activations.Length ? "" : "@")
                        .Append(((double)r[2]).ToString(energy, CultureInfo.InvariantCulture));
                parts.Add(text.ToString());
            }
            if (m_ranges.Count > 0)
            {
                var ranges = new List<string>();
                foreach (double[] r in m_ranges)
                    ranges.Add(r[0].ToString(mass, CultureInfo.InvariantCulture) + "-" + r[1].ToString(mass, CultureInfo.InvariantCulture));
                parts.Add("[" + string.Join(", ", ranges.ToArray()) + "]");
            }
            return string.Join(" ", parts.ToArray());
        }

        private static void Add(List<string> parts, string[] names, int value)
        {
            if (value >= 0 && value < names.Length && names[value] != null)
                parts.Add(names[value]);
        }
    }
}
