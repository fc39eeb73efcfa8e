namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Defines a list of scan modes with the associated scan filter
    /// </summary>
    public enum ScanModeType
    {
        Full = 0,

        Zoom = 1,

        Sim = 2,

        Srm = 3,

        Crm = 4,

        /// <summary>
        /// Any is 5, not the highest value, because Q1Ms and Q3Ms follow it.
        /// </summary>
        Any = 5,

        Q1Ms = 6,

        Q3Ms = 7
    }
}
