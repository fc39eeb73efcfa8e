/*
 * Accurate-mass mode of a scan event, numbered explicitly from 0 to 2.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum EventAccurateMass
    {
        Internal = 0,
        External = 1,
        Off = 2
    }
}
