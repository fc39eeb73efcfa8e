/*
 * A public settable record of run header values (two comments, expected run time, mass resolution
 * and precision), with GetObject returning the instance itself.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    public class IoMassSpecRunHeaderInfo : IwMassSpecRunHeaderInfo
    {
        public string Comment1 { get; set; }
        public string Comment2 { get; set; }
        public double ExpectedRunTime { get; set; }
        public double MassResolution { get; set; }
        public int Precision { get; set; }

        public Object GetObject()
        {
            return this;
        }
    }
}
