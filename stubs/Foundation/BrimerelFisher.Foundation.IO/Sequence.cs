// Stand-in code, not the vendor's: the sequence file reader of the Foundation IO stand-in. It reads
// the plain sequence format of stubs/Shared/SequenceText.cs, shared with the CommonCore stand-in.
using System;
using System.Collections.Generic;
using BrimerelFisher.StandIn;

namespace BrimerelFisher.Foundation.IO
{
    public enum SampleType
    {
        Unknown = 0, Blank = 1, QC = 2, StdClear = 3, StdUpdate = 4, StdBracket = 5, StdBracketStart = 6,
        StdBracketEnd = 7, Program = 8, SolventBlank = 9, MatrixBlank = 10, MatrixSpike = 11, MatrixSpikeDuplicate = 12
    }

    /// <summary>
    /// One sample of a sequence, or the sample of a RAW file.
    /// </summary>
    public class SequenceRow
    {
        internal string[] UserTexts = new string[0];

        public SequenceRow()
        {
            Barcode = Comment = InstrumentMethodFile = Path = RawFile = SampleId = SampleName = "";
        }

        public SequenceRow(SequenceRow other)
        {
            Barcode = other.Barcode;
            Comment = other.Comment;
            InstrumentMethodFile = other.InstrumentMethodFile;
            Path = other.Path;
            RawFile = other.RawFile;
            SampleId = other.SampleId;
            SampleName = other.SampleName;
            RowNumber = other.RowNumber;
            Sample = other.Sample;
            UserTexts = (string[])other.UserTexts.Clone();
        }

        public string Barcode { get; set; }

        public string Comment { get; set; }

        public string InstrumentMethodFile { get; set; }

        public string Path { get; set; }

        public string RawFile { get; set; }

        public string SampleId { get; set; }

        public string SampleName { get; set; }

        public int RowNumber { get; set; }

        public SampleType Sample { get; set; }

        /// <summary>
        /// Null past the last user text.
        /// </summary>
        public string GetUserText(int index)
        {
            return index >= 0 && index < UserTexts.Length ? UserTexts[index] : null;
        }
    }

    /// <summary>
    /// A sequence file, read whole on Open; rows count from 0.
    /// </summary>
    public class Sequence
    {
        private readonly List<SequenceRow> m_rows = new List<SequenceRow>();
        private string[] m_userLabels = new string[0];

        /// <summary>
        /// Reads the file (ReadOnly or ReadWrite); false when it can't be read or isn't a sequence.
        /// This stand-in writes no sequences, so the Create flags give false.
        /// </summary>
        public bool Open(string fileName, OpenFlag flag)
        {
            Close();
            if (flag != OpenFlag.ReadOnly && flag != OpenFlag.ReadWrite)
                return false;
            SequenceText text;
            try
            {
                text = SequenceText.Read(fileName);
            }
            catch (Exception)
            {
                return false;
            }
            m_userLabels = text.UserLabels;
            foreach (Dictionary<string, string> values in text.Rows)
            {
                m_rows.Add(new SequenceRow
                {
                    Sample = SequenceText.GetSampleType<SampleType>(values),
                    SampleName = SequenceText.Get(values, "SampleName"),
                    SampleId = SequenceText.Get(values, "SampleId"),
                    Path = SequenceText.Get(values, "Path"),
                    RawFile = SequenceText.Get(values, "RawFileName"),
                    InstrumentMethodFile = SequenceText.Get(values, "InstrumentMethodFile"),
                    Barcode = SequenceText.Get(values, "Barcode"),
                    Comment = SequenceText.Get(values, "Comment"),
                    RowNumber = SequenceText.GetRowNumber(values),
                    UserTexts = SequenceText.GetUserTexts(values)
                });
            }
            return true;
        }

        /// <summary>
        /// Null past the last row.
        /// </summary>
        public SequenceRow GetRow(int index)
        {
            return index >= 0 && index < m_rows.Count ? m_rows[index] : null;
        }

        /// <summary>
        /// Null past the last label.
        /// </summary>
        public string GetUserColumnLabel(int index)
        {
            return index >= 0 && index < m_userLabels.Length ? m_userLabels[index] : null;
        }

        public void Close()
        {
            m_rows.Clear();
            m_userLabels = new string[0];
        }

        public void Dispose()
        {
            Close();
        }
    }
}
