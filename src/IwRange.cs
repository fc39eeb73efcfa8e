/*
 * Opaque range that exposes only its underlying object through GetObject.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwRange
    {
        object GetObject();
    }
}
