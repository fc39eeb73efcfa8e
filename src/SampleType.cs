namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Defines the types of sample
    /// </summary>
    public enum SampleType
    {
        /// <summary>
        /// Values are explicit, and Unknown being 0 makes it the value of an unset field.
        /// </summary>
        Unknown = 0,

        Blank = 1,

        QC = 2,

        StdClear = 3,

        StdUpdate = 4,

        StdBracket = 5,

        StdBracketStart = 6,

        StdBracketEnd = 7,

        Program = 8,

        /// <summary>
        /// Sample type for a solvent blank
        /// </summary>
        SolventBlank = 9,

        /// <summary>
        /// Sample type for a matrix blank
        /// </summary>
        MatrixBlank = 10,

        /// <summary>
        /// Sample type for a matrix spike or spiked sample
        /// </summary>
        MatrixSpike = 11,

        /// <summary>
        /// Sample type for a duplicate spike or duplicate spiked sample
        /// </summary>
        MatrixSpikeDuplicate = 12
    }
}
