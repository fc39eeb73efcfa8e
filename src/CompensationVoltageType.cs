/*
 * Kinds of compensation voltage value, from NoValue 0 to Any 4.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum CompensationVoltageType
    {
        NoValue,
        SingleValue,
        Ramp,
        SIM,
        Any
    }
}
