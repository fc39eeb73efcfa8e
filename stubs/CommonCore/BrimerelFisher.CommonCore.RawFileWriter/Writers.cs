// Stand-in code, not the vendor's: the factories and writers of the CommonCore writer stand-in.
// Each write records its values in the plain text raw file (RawFile.cs) and reports success.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.RawFileWriter
{
    public static class RawFileWriterFactory
    {
        /// <summary>
        /// A writer for a new raw file, or null when the file can't be written.
        /// </summary>
        public static IRawFileWriter CreateRawFileWriter(string fileName, bool permitRenaming)
        {
            RawFile file = RawFile.Create(fileName, permitRenaming);
            return file == null ? null : new RawFileWriter(file);
        }
    }

    public static class DeviceWriterFactory
    {
        public static IMassSpecDeviceWriter CreateMassSpecWriter(string fileName)
        {
            return new MassSpecWriter(RawFile.ForDevice(fileName));
        }

        public static IAnalogDeviceWriter CreateMsAnalogWriter(string fileName)
        {
            return new AnalogWriter(RawFile.ForDevice(fileName));
        }
    }

    internal sealed class RawFileWriter : IRawFileWriter
    {
        private RawFile m_file;

        internal RawFileWriter(RawFile file)
        {
            m_file = file;
        }

        public string RawFileName
        {
            get { return m_file.FileName; }
            set { m_file.Rename(value); }
        }

        public bool RefreshViewOfFile()
        {
            return m_file.Save();
        }

        /// <summary>
        /// Stores the method file's path, names and descriptions, and its text line by line.
        /// False when the method file can't be read.
        /// </summary>
        public bool StoreInstrumentMethod(string instrumentMethodPath, string[] storageNames, string[] descriptions, bool deleteMethodFile)
        {
            string[] content;
            try
            {
                content = System.IO.File.ReadAllLines(instrumentMethodPath);
            }
            catch (Exception)
            {
                return false;
            }
            lock (m_file)
            {
                m_file.Method.Clear();
                m_file.Method.Add("Path=" + instrumentMethodPath);
                m_file.Method.Add("StorageNames=" + Text.J(storageNames));
                m_file.Method.Add("Descriptions=" + Text.J(descriptions));
                foreach (string line in content)
                    m_file.Method.Add("| " + line);
            }
            if (deleteMethodFile)
                System.IO.File.Delete(instrumentMethodPath);
            return m_file.Save();
        }

        public bool UpdateSequenceRow(ISampleInformation sampleInformation)
        {
            lock (m_file)
            {
                m_file.Sample.Clear();
                m_file.Sample.AddRange(((SampleInformation)sampleInformation).Lines());
            }
            return m_file.Save();
        }

        public bool UpdateFileHeader(IFileHeaderUpdate fileHeader)
        {
            var header = (FileHeader)fileHeader;
            lock (m_file)
            {
                m_file.Header.Clear();
                m_file.Header.Add("WhoCreatedId=" + header.WhoCreatedId);
                m_file.Header.Add("WhoCreatedLogon=" + header.WhoCreatedLogon);
                m_file.Header.Add("FileDescription=" + header.FileDescription);
            }
            return m_file.Save();
        }

        public bool SaveRawFile(bool partialSave)
        {
            m_file.Saved = partialSave ? "partial" : "final";
            return m_file.Save();
        }

        public void Dispose()
        {
            if (m_file != null)
            {
                m_file.Save();
                m_file.Close();
                m_file = null;
            }
        }
    }

    internal abstract class DeviceWriter : IDisposable
    {
        protected readonly RawFile File;
        protected readonly List<string> Records;
        private bool m_disposed;

        protected DeviceWriter(RawFile file, string kind)
        {
            File = file;
            Records = file.AddDevice(kind);
            file.Save();
        }

        /// <summary>
        /// Records one line in the device's section; false once the writer is disposed.
        /// </summary>
        protected bool Add(string name, string values)
        {
            return !m_disposed && File.Add(Records, name + ": " + values);
        }

        public bool WriteInstrumentInfo(IInstrumentDataAccess instrumentData)
        {
            return Add("InstrumentInfo", ((InstrumentData)instrumentData).Line());
        }

        public bool WriteInstExpectedRunTime(double runtime)
        {
            return Add("ExpectedRunTime", Text.N(runtime));
        }

        public bool WriteStatusLogHeader(IHeaderItem[] headerItems)
        {
            return Add("StatusLogHeader", HeaderItem.Layout(headerItems));
        }

        public bool WriteInstComments(string comment1, string comment2)
        {
            return Add("Comments", "Comment1=" + comment1 + "; Comment2=" + comment2);
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }

    internal sealed class AnalogWriter : DeviceWriter, IAnalogDeviceWriter
    {
        internal AnalogWriter(RawFile file) : base(file, "Analog")
        {
        }

        public bool WriteInstData(double[] instData, IAnalogScanIndex scanIndex)
        {
            var index = (AnalogScanIndex)scanIndex;
            var values = new List<string>();
            foreach (double value in instData)
                values.Add(Text.N(value));
            return Add("InstData", string.Format("StartTime={0}; TIC={1}; NumberOfChannels={2}; Values={3}",
                Text.N(index.StartTime), Text.N(index.TIC), index.NumberOfChannels, string.Join(" ", values.ToArray())));
        }
    }

    internal sealed class MassSpecWriter : DeviceWriter, IMassSpecDeviceWriter
    {
        private MassSpecGenericHeaders m_headers = new MassSpecGenericHeaders();

        internal MassSpecWriter(RawFile file) : base(file, "MassSpec")
        {
        }

        public bool PrepareForRun(IInstrumentDataAccess instrumentData, IMassSpecGenericHeaders headers,
            IMassSpecRunHeaderInfo runHeaderInfo, IScanEvents methodScanEvents)
        {
            m_headers = (MassSpecGenericHeaders)headers;
            var run = (MassSpecRunHeaderInfo)runHeaderInfo;
            var segments = new List<string>();
            foreach (IScanEvent[] segment in ((ScanEventsBuilder)methodScanEvents).Segments)
            {
                var events = new List<string>();
                foreach (IScanEvent e in segment)
                    events.Add(((ScanEventBuilder)e).ToFilter().Compose(4, 2));
                segments.Add("{" + string.Join(", ", events.ToArray()) + "}");
            }
            return WriteInstrumentInfo(instrumentData) &&
                Add("TuneHeader", HeaderItem.Layout(m_headers.TuneHeader)) &&
                Add("TrailerExtraHeader", HeaderItem.Layout(m_headers.TrailerExtraHeader)) &&
                Add("StatusLogHeader", HeaderItem.Layout(m_headers.StatusLogHeader)) &&
                Add("RunHeader", string.Format("Comment1={0}; Comment2={1}; ExpectedRunTime={2}; MassResolution={3}; Precision={4}",
                    run.Comment1, run.Comment2, Text.N(run.ExpectedRunTime), Text.N(run.MassResolution), run.Precision)) &&
                Add("ScanEvents", string.Join(" ", segments.ToArray()));
        }

        public bool WriteInstScanIndex(IScanStatisticsAccess scanIndex, IScanEvent scanEvent)
        {
            return Add("ScanIndex", ((ScanStatistics)scanIndex).Line() + "; Event=" + ((ScanEventBuilder)scanEvent).ToFilter().Compose(4, 2));
        }

        public bool WriteTuneData(byte[] data)
        {
            return Add("Tune", Decode(m_headers.TuneHeader, data));
        }

        public bool WriteTrailerExtraData(byte[] data)
        {
            return Add("Trailer", Decode(m_headers.TrailerExtraHeader, data));
        }

        public bool WriteStatusLog(float retentionTime, byte[] data)
        {
            return Add("StatusLog", "RT=" + Text.N(retentionTime) + "; " + Decode(m_headers.StatusLogHeader, data));
        }

        public bool WriteStatusLog(float retentionTime, object[] data)
        {
            var values = new List<string>();
            foreach (object value in data)
                values.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
            return Add("StatusLog", "RT=" + Text.N(retentionTime) + "; Values=" + string.Join(" ", values.ToArray()));
        }

        public bool WriteErrorLog(float retentionTime, string message)
        {
            return Add("ErrorLog", "RT=" + Text.N(retentionTime) + "; " + message);
        }

        /// <summary>
        /// Spectrum data: the bytes read as 8-byte floating point numbers (mass, intensity, ...).
        /// </summary>
        public bool WriteInstData(byte[] data, SpectrumPacketType packetType)
        {
            if (data.Length % 8 != 0)
                return Add("InstData", "PacketType=" + packetType + "; Bytes=" + BitConverter.ToString(data));
            var values = new List<string>();
            for (int i = 0; i < data.Length; i += 8)
                values.Add(Text.N(BitConverter.ToDouble(data, i)));
            return Add("InstData", "PacketType=" + packetType + "; Values=" + string.Join(" ", values.ToArray()));
        }

        /// <summary>
        /// label=value for each item of the layout (little-endian numbers; a string item takes its
        /// length in bytes, twice that for WCHAR_STRING); the bytes in hex when they don't fit it.
        /// </summary>
        private static string Decode(IHeaderItem[] layout, byte[] data)
        {
            var values = new List<string>();
            int at = 0;
            try
            {
                foreach (HeaderItem item in layout ?? new IHeaderItem[0])
                {
                    string format = (item.IsScientificNotation ? "E" : "F") + Math.Max(0, item.StringLengthOrPrecision);
                    string value;
                    int size;
                    switch (item.DataType)
                    {
                        case GenericDataTypes.NONE: size = 0; value = null; break;
                        case GenericDataTypes.CHAR: size = 1; value = ((char)data[at]).ToString(); break;
                        case GenericDataTypes.TRUEFALSE: size = 1; value = data[at] != 0 ? "True" : "False"; break;
                        case GenericDataTypes.YESNO: size = 1; value = data[at] != 0 ? "Yes" : "No"; break;
                        case GenericDataTypes.ONOFF: size = 1; value = data[at] != 0 ? "On" : "Off"; break;
                        case GenericDataTypes.UCHAR: size = 1; value = data[at].ToString(); break;
                        case GenericDataTypes.SHORT: size = 2; value = BitConverter.ToInt16(data, at).ToString(); break;
                        case GenericDataTypes.USHORT: size = 2; value = BitConverter.ToUInt16(data, at).ToString(); break;
                        case GenericDataTypes.LONG: size = 4; value = BitConverter.ToInt32(data, at).ToString(); break;
                        case GenericDataTypes.ULONG: size = 4; value = BitConverter.ToUInt32(data, at).ToString(); break;
                        case GenericDataTypes.FLOAT: size = 4; value = BitConverter.ToSingle(data, at).ToString(format, CultureInfo.InvariantCulture); break;
                        case GenericDataTypes.DOUBLE: size = 8; value = BitConverter.ToDouble(data, at).ToString(format, CultureInfo.InvariantCulture); break;
                        case GenericDataTypes.CHAR_STRING: size = item.StringLengthOrPrecision; value = Encoding.ASCII.GetString(data, at, size).TrimEnd('\0'); break;
                        default: size = 2 * item.StringLengthOrPrecision; value = Encoding.Unicode.GetString(data, at, size).TrimEnd('\0'); break;
                    }
                    if (at + size > data.Length)
                        throw new ArgumentException();
                    values.Add(value == null ? item.Label : item.Label + "=" + value);
                    at += size;
                }
            }
            catch (Exception)
            {
                at = -1;
            }
            return at == data.Length ? string.Join("; ", values.ToArray()) : "Bytes=" + BitConverter.ToString(data);
        }
    }
}
