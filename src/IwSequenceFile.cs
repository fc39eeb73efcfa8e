/*
 * Disposable sequence file giving sample rows by index, plus user labels.
 */
using System;

namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwSequenceFile : IDisposable
    {
        IwSampleInformation GetRow(int index);

        string[] GetUserLabels();
    }
}
