/*
 * Per-scan statistics passed to IwIMassSpecDeviceWriter.WriteInstScanIndex: scan, segment, event
 * and cycle numbers, mass range, base peak, TIC, start time and packet details. CcScanStatistics
 * implements it over a reflected object.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwScanStatistics
    {
        double BasePeakIntensity { get; set; }

        double BasePeakMass { get; set; }

        int CycleNumber { get; set; }

        double HighMass { get; set; }

        double LowMass { get; set; }

        int PacketCount { get; set; }

        int PacketType { get; set; }

        int ScanEventNumber { get; set; }

        int ScanNumber { get; set; }

        string ScanType { get; set; }

        int SegmentNumber { get; set; }

        double StartTime { get; set; }

        double TIC { get; set; }

        object GetObject();
    }
}
