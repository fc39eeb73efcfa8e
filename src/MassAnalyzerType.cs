namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Defines the types of mass analyzer associated with this scan filter
    /// </summary>
    public enum MassAnalyzerType
    {
        /// <summary>
        /// Values are implicit from 0, so Any is 6. Inserting or reordering shifts every later
        /// value.
        /// </summary>
        MassAnalyzerITMS,

        MassAnalyzerTQMS,

        MassAnalyzerSQMS,

        MassAnalyzerTOFMS,

        MassAnalyzerFTMS,

        MassAnalyzerSector,

        Any
    }
}
