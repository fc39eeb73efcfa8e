/*
 * Three-way flag for scan event features: On 0, Off 1, Any 2.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum TriState
    {
        On,

        Off,

        Any
    }
}
