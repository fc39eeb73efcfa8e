/*
 * Scan polarity, with implicit values Negative 0, Positive 1 and Any 2.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum PolarityType
    {
        Negative,

        Positive,

        Any
    }
}
