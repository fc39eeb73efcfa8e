namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Implicit numbering: Valid 0, Any 1, NCE 2 (collision energy valid), eV 3 (not valid).
    /// </summary>
    public enum EnergyType
    {
        Valid,
        Any,
        NCE,
        eV
    }
}
