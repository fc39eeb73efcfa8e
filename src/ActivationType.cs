namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// Implicit numbering, CollisionInducedDissociation 0 through Any 6; the backends get these
    /// numbers through int.
    /// </summary>
    public enum ActivationType
    {
        CollisionInducedDissociation,
        MultiplePhotonDissociation,
        ElectronCaptureDissociation,
        PulsedQDissociation,
        ElectronTransferDissociation,
        HigherEnergyCollisionalDissociation,
        Any
    }
}
