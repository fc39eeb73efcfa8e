/*
 * Opaque header item that exposes only its underlying object through GetObject.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwHeaderItem
    {
        object GetObject();
    }
}
