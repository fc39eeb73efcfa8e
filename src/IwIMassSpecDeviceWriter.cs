/*
 * Disposable contract for writing a mass-spec device's data. PrepareForRun takes instrument data,
 * generic headers, run header info and the method's scan events. The other methods write scan
 * indexes, tune, trailer-extra, status and error logs, and spectrum packets. Tune, trailer-extra,
 * status-log and instrument data each come as a byte array or as a pointer with a size. Each call
 * returns success as a bool.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwIMassSpecDeviceWriter : IDisposable
    {
        bool PrepareForRun(IwInstrumentData instrumentId, IwMassSpecGenericHeaders headers, IwMassSpecRunHeaderInfo runHeaderInfo, IwScanEventsBuilder methodScanEvents);

        bool WriteInstScanIndex(IwScanStatistics scanIndex, IwScanEventBuilder scanEvent);

        bool WriteTuneData(byte[] data);

        bool WriteTrailerExtraData(byte[] data);

        bool WriteStatusLog(float retentionTime, byte[] data);

        bool WriteTuneData(IntPtr data, int size);

        bool WriteTrailerExtraData(IntPtr data, int size);

        bool WriteStatusLog(float retentionTime, IntPtr data, int size);

        bool WriteErrorLog(float retentionTime, string message);

        bool WriteInstData(byte[] data, SpectrumPacketType packetType);

        bool WriteInstData(IntPtr data, int size, SpectrumPacketType packetType);
    }
}
