// Stand-in code, not the vendor's: the sequence reader and the scan event of the CommonCore reader
// stand-in. Sequence files are in the plain text format of stubs/Shared/SequenceText.cs; filter
// strings are composed by stubs/Shared/FilterText.cs (compiled into the data stand-in).
using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.StandIn;

namespace BrimerelFisher.CommonCore.RawFileReader
{
    public interface ISequenceInfo
    {
        string[] UserLabel { get; }
    }

    public interface ISequenceFileAccess
    {
        ISequenceInfo Info { get; }
        bool IsOpen { get; }
        List<SampleInformation> Samples { get; }
    }

    public static class SequenceFileReader
    {
        /// <summary>
        /// Reads the whole file and lets it go; IsOpen is false when it can't be read.
        /// </summary>
        public static ISequenceFileAccess OpenSequence(string fileName)
        {
            var result = new SequenceFile();
            try
            {
                SequenceText text = SequenceText.Read(fileName);
                result.UserLabel = text.UserLabels;
                foreach (var row in text.Rows)
                {
                    var texts = new List<string>(SequenceText.GetUserTexts(row));
                    while (texts.Count < 5)
                        texts.Add("");
                    result.Samples.Add(new SampleInformation
                    {
                        SampleType = SequenceText.GetSampleType<SampleType>(row),
                        SampleName = SequenceText.Get(row, "SampleName"),
                        SampleId = SequenceText.Get(row, "SampleId"),
                        Path = SequenceText.Get(row, "Path"),
                        RawFileName = SequenceText.Get(row, "RawFileName"),
                        InstrumentMethodFile = SequenceText.Get(row, "InstrumentMethodFile"),
                        Barcode = SequenceText.Get(row, "Barcode"),
                        Comment = SequenceText.Get(row, "Comment"),
                        RowNumber = SequenceText.GetRowNumber(row),
                        UserText = texts.ToArray()
                    });
                }
                result.IsOpen = true;
            }
            catch (Exception)
            {
                result.Samples.Clear();
            }
            return result;
        }

        private sealed class SequenceFile : ISequenceFileAccess, ISequenceInfo
        {
            private readonly List<SampleInformation> m_samples = new List<SampleInformation>();

            public ISequenceInfo Info { get { return this; } }
            public bool IsOpen { get; internal set; }
            public List<SampleInformation> Samples { get { return m_samples; } }
            public string[] UserLabel { get; internal set; }
        }
    }
}

namespace BrimerelFisher.CommonCore.RawFileReader.StructWrappers.Scan
{
    public class ScanEvent
    {
        private readonly FilterText m_filter;

        private ScanEvent(FilterText filter)
        {
            m_filter = filter;
        }

        /// <summary>
        /// A scan event with the builder's settings as they are now.
        /// </summary>
        public static ScanEvent FromEvent(IScanEvent scanEvent)
        {
            return new ScanEvent(((ScanEventBuilder)scanEvent).ToFilter());
        }

        /// <summary>
        /// The filter string with masses and energies to the given number of decimals, cut to
        /// maxLength characters unless maxLength is negative.
        /// </summary>
        public static string ToAutoFilterString(ScanEvent scanEvent, int massPrecision, int maxLength, int energyPrecision)
        {
            string text = scanEvent.m_filter.Compose(massPrecision, energyPrecision);
            return maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        public override string ToString()
        {
            return ToAutoFilterString(this, 4, -1, 2);
        }
    }
}
