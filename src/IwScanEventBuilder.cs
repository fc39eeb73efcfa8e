/*
 * Builds the description of one scan event. Most features pair an On/Off/Any TriState flag with an
 * enum or a double value. List-like settings such as compensation voltages, mass calibrators, mass
 * ranges, MS stages and source fragmentation values and ranges are filled through Add methods.
 * GetObject exposes the underlying object, which IwScanEventsBuilder.AddSegment collects and
 * IwIMassSpecDeviceWriter.WriteInstScanIndex accepts alongside scan statistics.
 */
using System.Collections.Generic;

namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwScanEventBuilder
    {
        EventAccurateMass AccurateMass { get; set; }

        /// <summary>
        /// The flag, the value kind in CompensationVoltType, and the values added through
        /// AddCompensationVoltageValue are three separate members.
        /// </summary>
        TriState CompensationVoltage { get; set; }

        CompensationVoltageType CompensationVoltType { get; set; }

        TriState Corona { get; set; }

        TriState Dependent { get; set; }

        DetectorType Detector { get; set; }

        double DetectorValue { get; set; }

        /// <summary>
        /// Dissociation and activation features pair a TriState flag with a separate double value
        /// member, as this one does with ElectronCaptureDissociationValue.
        /// </summary>
        TriState ElectronCaptureDissociation { get; set; }

        double ElectronCaptureDissociationValue { get; set; }

        TriState ElectronTransferDissociation { get; set; }

        double ElectronTransferDissociationValue { get; set; }

        TriState Enhanced { get; set; }

        FieldFreeRegionType FieldFreeRegion { get; set; }

        TriState HigherEnergyCiD { get; set; }

        double HigherEnergyCiDValue { get; set; }

        IonizationModeType IonizationMode { get; set; }

        bool IsCustom { get; set; }

        bool IsValid { get; set; }

        TriState Lock { get; set; }

        MassAnalyzerType MassAnalyzer { get; set; }

        /// <summary>
        /// Has no setter; among these members, mass ranges enter only through AddMassRange and
        /// AddMassRanges.
        /// </summary>
        int MassRangeCount { get; }

        MSOrderType MSOrder { get; set; }

        TriState MultiNotch { get; set; }

        TriState MultiplePhotonDissociation { get; set; }

        double MultiplePhotonDissociationValue { get; set; }

        TriState Multiplex { get; set; }

        TriState MultiStateActivation { get; set; }

        string Name { get; set; }

        TriState ParamA { get; set; }

        TriState ParamB { get; set; }

        TriState ParamF { get; set; }

        TriState ParamR { get; set; }

        TriState ParamV { get; set; }

        TriState PhotoIonization { get; set; }

        PolarityType Polarity { get; set; }

        TriState PulsedQDissociation { get; set; }

        double PulsedQDissociationValue { get; set; }

        ScanDataType ScanData { get; set; }

        ScanModeType ScanMode { get; set; }

        long ScanTypeIndex { get; set; }

        SectorScanType SectorScan { get; set; }

        /// <summary>
        /// The fragmentation flag, its value kind, and the values and mass ranges added through the
        /// Add methods are set independently.
        /// </summary>
        TriState SourceFragmentation { get; set; }

        SourceFragmentationValueType SourceFragmentationType { get; set; }

        TriState SupplementalActivation { get; set; }

        TriState TurboScan { get; set; }

        TriState Ultra { get; set; }

        TriState Wideband { get; set; }

        void AddCompensationVoltageValue(double value);

        void AddMassCalibrator(double value);

        double GetMassCalibrator(int index);

        void AddMassCalibrators(IEnumerable<double> value);

        void AddMassRange(IwRange range);

        void AddMassRanges(IEnumerable<IwRange> ranges);

        void AddMsStage(IwMsStage stage);

        void AddMsStages(IEnumerable<IwMsStage> stages);

        void AddSourceFragmentationMassRange(IwRange range);

        void AddSourceFragmentationValue(double value);

        /// <summary>
        /// CcScanEventsBuilder.AddSegment stores this result in an array typed to the data
        /// assembly's IScanEvent, so it must be an instance of that type.
        /// </summary>
        object GetObject();
    }
}
