/*
 * Sector scan kind: SectorBScan 0, SectorEScan 1, Any 2.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum SectorScanType
    {
        SectorBScan,

        SectorEScan,

        Any
    }
}
