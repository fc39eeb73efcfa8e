/*
 * Groups the tune, trailer-extra and status-log header item arrays that PrepareForRun receives.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwMassSpecGenericHeaders
    {
        IwHeaderItem[] TuneHeader { get; set; }

        IwHeaderItem[] TrailerExtraHeader { get; set; }

        IwHeaderItem[] StatusLogHeader { get; set; }

        object GetObject();
    }
}
