/*
 * Run header values given to PrepareForRun: two comments, expected run time, mass resolution and
 * precision.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwMassSpecRunHeaderInfo
    {
        string Comment1 { get; set; }

        string Comment2 { get; set; }

        double ExpectedRunTime { get; set; }

        double MassResolution { get; set; }

        int Precision { get; set; }

        object GetObject();
    }
}
