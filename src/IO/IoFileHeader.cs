/*
 * A plain settable record of who created a RAW file and what its description is; GetObject returns
 * the instance itself.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoFileHeader : IwFileHeader
    {
        public string WhoCreatedId { get; set; }
        public string WhoCreatedLogon { get; set; }
        public string FileDescription { get; set; }

        public Object GetObject()
        {
            return this;
        }
    }
}
