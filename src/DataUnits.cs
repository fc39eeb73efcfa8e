namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// None is 0 and means invalid units, so an unset DataUnits reads as invalid. Implicit
    /// numbering gives Volts 4 and MicroVolts 6.
    /// </summary>
    public enum DataUnits
    {
        /// <summary>
        /// Invalid data units
        /// </summary>
        None,

        /// <summary>
        /// Absorbance Units (AU)
        /// </summary>
        AbsorbanceUnits,

        /// <summary>
        /// Milli-Absorbance Units (mAU)
        /// </summary>
        MilliAbsorbanceUnits,

        /// <summary>
        /// Micro-Absorbance Units (uAU)
        /// </summary>
        MicroAbsorbanceUnits,


        /// <summary>
        /// Volts
        /// </summary>
        Volts,


        /// <summary>
        /// Milli Volts (mV)
        /// </summary>
        MilliVolts,

        /// <summary>
        /// Micro Volts (uV)
        /// </summary>
        MicroVolts
    }
}
