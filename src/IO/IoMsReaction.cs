/*
 * A settable record of one MS reaction, covering the activation, the collision energy with its
 * validity flag, and the precursor mass range with its isolation width. The internal constructor
 * leaves every value at its default. GetObject logs when debug collecting is on and returns the
 * instance.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoMsReaction : IwMsReaction
    {
        internal IoMsReaction()
        {
        }

        public ActivationType ActivationType { get; set; }
        public double CollisionEnergy { get; set; }

        public bool CollisionEnergyValid { get; set; }
        public double FirstPrecursorMass { get; set; }
        public double IsolationWidth { get; set; }
        public double IsolationWidthOffset { get; set; }
        public double LastPrecursorMass { get; set; }
        public bool MultipleActivation { get; set; }
        public double PrecursorMass { get; set; }
        public bool PrecursorRangeIsValid { get; set; }

        public Object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("IoMsStage content ACCESS");
            }

            return this;
        }
    }
}
