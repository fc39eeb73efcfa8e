namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// One sequence row. It is read through SeqRow or IwSequenceFile.GetRow and written back with
    /// UpdateSequenceRow.
    /// </summary>
    public interface IwSampleInformation
    {
        string Barcode { get; set; }

        string Comment { get; set; }

        string InstrumentMethodFile { get; set; }

        string Path { get; set; }

        string RawFileName { get; set; }

        int RowNumber { get; set; }

        string SampleId { get; set; }

        string SampleName { get; set; }

        /// <summary>
        /// Returns the user text
        /// </summary>
        /// <param name="index">The index of the requested field</param>
        /// <returns>The content of the specified user text field</returns>
        string GetUserText(int index);

        SampleType SampleType { get; set; }

        object GetObject();
    }
}
