/*
 * Ionization modes a scan event can record, numbered implicitly from ElectronIonization 0 to Tdip
 * 8.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum IonizationModeType
    {
        ElectronIonization,

        ChemicalIonization,

        FastAtomBombardment,

        ElectrosprayIonization,

        AtmosphericPressureChemicalIonization,

        ThermosprayIonization,

        SurfaceAssistedLaserDesorptionIonization,

        Desi,

        Tdip
    }
}
