/*
 * Scan data form: Centroid 0, Profile 1, Any 2.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum ScanDataType
    {
        Centroid,
        Profile,
        Any
    }
}
