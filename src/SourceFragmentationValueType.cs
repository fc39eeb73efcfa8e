/*
 * Kinds of source fragmentation value, numbered 0 to 4 like CompensationVoltageType.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum SourceFragmentationValueType
    {
        NoValue,

        SingleValue,

        Ramp,

        SIM,

        Any
    }
}
