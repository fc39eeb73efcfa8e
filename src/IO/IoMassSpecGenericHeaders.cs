/*
 * Holds the three arrays of header items for tune, trailer extra and status log data; GetObject
 * returns the instance itself.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoMassSpecGenericHeaders : IwMassSpecGenericHeaders
    {
        public IwHeaderItem[] TuneHeader { get; set; }
        public IwHeaderItem[] TrailerExtraHeader { get; set; }
        public IwHeaderItem[] StatusLogHeader { get; set; }

        public Object GetObject()
        {
            return this;
        }
    }
}
