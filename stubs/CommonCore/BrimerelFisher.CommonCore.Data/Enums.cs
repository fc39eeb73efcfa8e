// Stand-in code, not the vendor's: the enums of the CommonCore data stand-in. Their numbers are
// those of the project's own enums (src/*.cs), which the wrappers pass through int.
namespace BrimerelFisher.CommonCore.Data.Business
{
    public enum GenericDataTypes
    {
        NONE, CHAR, TRUEFALSE, YESNO, ONOFF, UCHAR, SHORT, USHORT, LONG, ULONG, FLOAT, DOUBLE, CHAR_STRING, WCHAR_STRING
    }

    public enum DataUnits { None, AbsorbanceUnits, MilliAbsorbanceUnits, MicroAbsorbanceUnits, Volts, MilliVolts, MicroVolts }

    public enum SampleType
    {
        Unknown, Blank, QC, StdClear, StdUpdate, StdBracket, StdBracketStart, StdBracketEnd, Program, SolventBlank,
        MatrixBlank, MatrixSpike, MatrixSpikeDuplicate
    }

    public enum SpectrumPacketType { FtCentroid = 20, FtProfile = 21 }
}

namespace BrimerelFisher.CommonCore.Data.FilterEnums
{
    public enum ActivationType
    {
        CollisionInducedDissociation, MultiplePhotonDissociation, ElectronCaptureDissociation, PulsedQDissociation,
        ElectronTransferDissociation, HigherEnergyCollisionalDissociation, Any
    }

    public enum CompensationVoltageType { NoValue, SingleValue, Ramp, SIM, Any }

    public enum DetectorType { Valid, Any, NotValid }

    public enum EnergyType { Valid, Any, NCE, eV }

    public enum EventAccurateMass { Internal, External, Off }

    public enum FieldFreeRegionType { FieldFreeRegion1, FieldFreeRegion2, Any }

    public enum IonizationModeType
    {
        ElectronIonization, ChemicalIonization, FastAtomBombardment, ElectrosprayIonization,
        AtmosphericPressureChemicalIonization, ThermosprayIonization, SurfaceAssistedLaserDesorptionIonization, Desi, Tdip
    }

    public enum MassAnalyzerType
    {
        MassAnalyzerITMS, MassAnalyzerTQMS, MassAnalyzerSQMS, MassAnalyzerTOFMS, MassAnalyzerFTMS, MassAnalyzerSector, Any
    }

    public enum MSOrderType { Ng = -3, Nl, Par, Any, Ms, Ms2, Ms3, Ms4, Ms5, Ms6, Ms7, Ms8, Ms9, Ms10 }

    public enum PolarityType { Negative, Positive, Any }

    public enum ScanDataType { Centroid, Profile, Any }

    public enum ScanModeType { Full, Zoom, Sim, Srm, Crm, Any, Q1Ms, Q3Ms }

    public enum SectorScanType { SectorBScan, SectorEScan, Any }

    public enum SourceFragmentationValueType { NoValue, SingleValue, Ramp, SIM, Any }

    public enum TriState { On, Off, Any }
}
