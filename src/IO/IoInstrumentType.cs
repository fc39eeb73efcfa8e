namespace Brimerel.Prometheus.IoWrapper.IO
{
    /// <summary>
    /// Defines the various type of instrument
    /// </summary>
    /// <seealso cref="IoInstrument"/>
    internal enum IoInstrumentType
    {
        /// <summary>
        /// No instrument. This is used to match an incorrect PDA request.
        /// </summary>
        None = -1,

        /// <summary>
        /// The Mass-Spec object.
        /// </summary>
        MassSpec,

        /// <summary>
        /// The mass-spec object that also logs analog data.
        /// </summary>
        MassSpecAnalog,

        /// <summary>
        /// The analog only object.
        /// </summary>
        Analog,

        /// <summary>
        /// The PDA object.
        /// </summary>
        PDA,

        /// <summary>
        /// The UV object.
        /// </summary>
        UV,

        /// <summary>
        /// The Status object.
        /// </summary>
        Status
    }
}
