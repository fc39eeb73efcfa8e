namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Implicit numbering: Valid 0, Any 1.
    /// </summary>
    public enum EnergyType
    {
        Valid,
        Any
    }
}
