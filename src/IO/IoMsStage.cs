/*
 * Groups the reactions of one MS stage. The constructor keeps the list it is given by reference,
 * so later changes to that list show through Reactions.
 */
using System;
using System.Collections.Generic;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoMsStage : IwMsStage
    {
        internal IoMsStage(List<IoMsReaction> reactions)
        {
            Reactions = reactions;
        }

        internal List<IoMsReaction> Reactions { get; private set; }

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
