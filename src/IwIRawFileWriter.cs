/*
 * Disposable contract for a raw file writer. It stores instrument methods, updates the sequence
 * row and file header, refreshes its view of the file, and saves fully or partially. It also
 * reports whether it has been disposed.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwIRawFileWriter : IDisposable
    {
        bool Disposed { get; }

        bool RefreshViewOfFile();

        bool StoringMethodContentDeletesFile { get; }

        bool StoreInstrumentMethod(string instrumentMethodFileName, string[] storageNames, string[] descriptions);

        IwSampleInformation SeqRow { get; }

        bool UpdateSequenceRow(IwSampleInformation sampleInformation);

        void UpdateFileHeader(IwFileHeader fileHeader);

        string RawFileName { get; set; }

        bool SaveRawFile(bool partialSave);
    }
}
