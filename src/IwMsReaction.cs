/*
 * Describes one precursor reaction: activation type, collision energy with its validity flag, a
 * single precursor mass or a first-to-last range with its own validity flag, and isolation width
 * with an offset.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwMsReaction
    {
        ActivationType ActivationType { get; set; }

        double CollisionEnergy { get; set; }

        bool CollisionEnergyValid { get; set; }

        double FirstPrecursorMass { get; set; }

        double IsolationWidth { get; set; }

        double IsolationWidthOffset { get; set; }

        double LastPrecursorMass { get; set; }

        bool MultipleActivation { get; set; }

        double PrecursorMass { get; set; }

        bool PrecursorRangeIsValid { get; set; }

        object GetObject();
    }
}
