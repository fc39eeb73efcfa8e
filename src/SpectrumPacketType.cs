/*
 * Packet types for WriteInstData; FtProfile implicitly takes 0x15, one past FtCentroid.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum SpectrumPacketType
    {
        FtCentroid = 0x14,
        FtProfile
    }
}
