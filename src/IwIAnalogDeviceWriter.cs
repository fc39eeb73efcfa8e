/*
 * Disposable contract for writing analog device data: instrument info, expected run time,
 * status-log header, comments, and scan data paired with an IwAnalogScanIndex. Each method reports
 * success as a bool.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwIAnalogDeviceWriter : IDisposable
    {
        bool WriteInstrumentInfo(IwInstrumentData instrumentData);

        bool WriteInstExpectedRunTime(double runtime);

        bool WriteStatusLogHeader(IwHeaderItem[] headerItems);

        bool WriteInstComments(string comment1, string comment2);

        bool WriteInstData(double[] instData, IwAnalogScanIndex scanIndex);
    }
}
