/*
 * Index entry for one analog scan, passed to WriteInstData with its data.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwAnalogScanIndex
    {
        int NumberOfChannels { get; set; }

        double StartTime { get; set; }

        double TIC { get; set; }

        object GetObject();
    }
}
