namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Negative members are filter-only markers and Any is 0. From Ms upward the value equals the
    /// MS order, so Ms3 is 3.
    /// </summary>
    public enum MSOrderType
    {
        /// <summary>
        /// No grandparent scan
        /// </summary>
        Ng = -3,

        /// <summary>
        /// No parent scan
        /// </summary>
        Nl = -2,

        /// <summary>
        /// parent scan (Scan filter only)
        /// </summary>
        Par = -1,

        Any = 0,

        Ms = 1,

        Ms2 = 2,

        Ms3 = 3,

        Ms4 = 4,

        Ms5 = 5,

        Ms6 = 6,

        Ms7 = 7,

        Ms8 = 8,

        Ms9 = 9,

        Ms10 = 10
    }
}
