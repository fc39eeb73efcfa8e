/*
 * Opaque MS stage that exposes only its underlying object through GetObject.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwMsStage
    {
        object GetObject();
    }
}
