/*
 * Describes an instrument: identity and version strings, channel labels, data units, flags, axis
 * labels and a validity flag. GetObject returns the underlying object behind the wrapper.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwInstrumentData
    {
        string Name { get; set; }

        string Model { get; set; }

        string SerialNumber { get; set; }

        string SoftwareVersion { get; set; }

        string HardwareVersion { get; set; }

        string[] ChannelLabels { get; set; }

        DataUnits Units { get; set; }

        string Flags { get; set; }

        string AxisLabelX { get; set; }

        string AxisLabelY { get; set; }

        bool IsValid { get; set; }

        object GetObject();
    }
}
