using System;

namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Flags enum: All equals CommonCore | Foundation, which is 3. Test single systems bitwise, not
    /// by equality.
    /// </summary>
    [Flags]
    public enum WrapperSystem
    {
        None = 0,
        /// <summary>
        /// Brimerel Common Core .Net
        /// </summary>
        CommonCore = 1, 

        /// <summary>
        /// Brimerel Foundation System
        /// </summary>
        Foundation = 2,

        /// <summary>
        /// CommonCore and Foundation
        /// </summary>
        All = 3
    }
}
