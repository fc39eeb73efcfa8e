/*
 * Detector validity for a scan event: Valid 0, Any 1, NotValid 2.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum DetectorType
    {
        Valid,
        Any,
        NotValid
    }
}
