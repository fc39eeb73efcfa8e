/*
 * Collects scan events in segments; CcScanEventsBuilder implements it through reflection.
 */
using System.Collections.Generic;

namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwScanEventsBuilder
    {
        void AddSegment(IEnumerable<IwScanEventBuilder> scanEvents);

        object GetObject();
    }
}
