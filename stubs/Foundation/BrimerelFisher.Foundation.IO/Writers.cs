// Stand-in code, not the vendor's: the device writers of the Foundation IO stand-in and the objects
// they take. VirtualMS (section MS) and VIRawfile (section Analog) append what they get to the RAW
// file that RawFile.Open made, found by its name, as plain text lines (see RawFile.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BrimerelFisher.Foundation.IO
{
    public enum GenericDataTypes
    {
        NONE = 0, CHAR = 1, TRUEFALSE = 2, YESNO = 3, ONOFF = 4, UCHAR = 5, SHORT = 6, USHORT = 7, LONG = 8,
        ULONG = 9, FLOAT = 10, DOUBLE = 11, CHAR_STRING = 12, WCHAR_STRING = 13
    }

    public enum AbsorbanceUnit
    {
        None = 0, AbsorbanceUnits = 1, MilliAbsorbanceUnits = 2, MicroAbsorbanceUnits = 3, Volts = 4, MilliVolts = 5, MicroVolts = 6
    }

    public enum InstrumentType { None = -1, MassSpec = 0, MassSpecAnalog = 1, Analog = 2, PDA = 3, UV = 4, Status = 5 }

    /// <summary>
    /// What an instrument is; ChannelLabels sizes the channel label list.
    /// </summary>
    public class InstID
    {
        private string[] m_labels = new string[0];

        public InstID()
        {
            InstModel = InstName = InstSerialNumber = SoftwareRev = HardwareRev = Flags = Xaxis = Yaxis = "";
        }

        public AbsorbanceUnit AbsorbanceUnits { get; set; }
        public string InstModel { get; set; }
        public string InstName { get; set; }
        public string InstSerialNumber { get; set; }
        public string SoftwareRev { get; set; }
        public string HardwareRev { get; set; }
        public string Flags { get; set; }
        public string Xaxis { get; set; }
        public string Yaxis { get; set; }
        public bool IsValid { get; set; }

        public int ChannelLabels
        {
            get { return m_labels.Length; }
            set { Array.Resize(ref m_labels, Math.Max(0, value)); }
        }

        public bool SetChannelLabel(string label, int index)
        {
            if (index < 0 || index >= m_labels.Length)
                return false;
            m_labels[index] = label;
            return true;
        }

        public string ChannelLabel(int index)
        {
            return index >= 0 && index < m_labels.Length ? m_labels[index] : null;
        }

        internal void Write(string file, string section)
        {
            Text.Append(file, section, "InstName", InstName, "InstModel", InstModel, "InstSerialNumber", InstSerialNumber,
                "SoftwareRev", SoftwareRev, "HardwareRev", HardwareRev, "Flags", Flags, "Xaxis", Xaxis, "Yaxis", Yaxis,
                "AbsorbanceUnits", AbsorbanceUnits, "IsValid", IsValid, "ChannelLabels", m_labels);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The fields of a tune, trailer or status record. A record is the fields' values packed in
    /// order without gaps: 1 byte for CHAR, UCHAR and the flags, 2 for (U)SHORT, 4 for (U)LONG and
    /// FLOAT, 8 for DOUBLE, the length in bytes for CHAR_STRING and twice it for WCHAR_STRING.
    /// </summary>
    public class GenericDataHeader
    {
        private string[] m_labels = new string[0];
        private GenericDataTypes[] m_types = new GenericDataTypes[0];
        private int[] m_lengths = new int[0];

        public int Fields
        {
            get { return m_labels.Length; }
            set
            {
                Array.Resize(ref m_labels, value);
                Array.Resize(ref m_types, value);
                Array.Resize(ref m_lengths, value);
            }
        }

        public bool ItemData(int index, string label, GenericDataTypes type, int lengthOrPrecision)
        {
            return ItemData(index, label, type, lengthOrPrecision, false);
        }

        public bool ItemData(int index, string label, GenericDataTypes type, int lengthOrPrecision, bool scientific)
        {
            if (index < 0 || index >= m_labels.Length)
                return false;
            m_labels[index] = label;
            m_types[index] = type;
            m_lengths[index] = lengthOrPrecision;
            return true;
        }

        internal string Definition()
        {
            return string.Join("|", m_labels.Select((label, i) => label + ":" + m_types[i] + ":" + m_lengths[i]));
        }

        private int Size(int i)
        {
            switch (m_types[i])
            {
                case GenericDataTypes.NONE: return 0;
                case GenericDataTypes.SHORT: case GenericDataTypes.USHORT: return 2;
                case GenericDataTypes.LONG: case GenericDataTypes.ULONG: case GenericDataTypes.FLOAT: return 4;
                case GenericDataTypes.DOUBLE: return 8;
                case GenericDataTypes.CHAR_STRING: return m_lengths[i];
                case GenericDataTypes.WCHAR_STRING: return 2 * m_lengths[i];
                default: return 1;
            }
        }

        /// <summary>
        /// Copies one record from record and gives its fields in order, label:value|...
        /// </summary>
        internal string Read(IntPtr record)
        {
            var bytes = new byte[Enumerable.Range(0, m_labels.Length).Sum(i => Size(i))];
            Marshal.Copy(record, bytes, 0, bytes.Length);
            var values = new string[m_labels.Length];
            for (int i = 0, at = 0; i < values.Length; at += Size(i), i++)
            {
                switch (m_types[i])
                {
                    case GenericDataTypes.NONE: values[i] = ""; break;
                    case GenericDataTypes.CHAR: values[i] = ((sbyte)bytes[at]).ToString(); break;
                    case GenericDataTypes.UCHAR: values[i] = bytes[at].ToString(); break;
                    case GenericDataTypes.TRUEFALSE: values[i] = bytes[at] != 0 ? "True" : "False"; break;
                    case GenericDataTypes.YESNO: values[i] = bytes[at] != 0 ? "Yes" : "No"; break;
                    case GenericDataTypes.ONOFF: values[i] = bytes[at] != 0 ? "On" : "Off"; break;
                    case GenericDataTypes.SHORT: values[i] = BitConverter.ToInt16(bytes, at).ToString(); break;
                    case GenericDataTypes.USHORT: values[i] = BitConverter.ToUInt16(bytes, at).ToString(); break;
                    case GenericDataTypes.LONG: values[i] = BitConverter.ToInt32(bytes, at).ToString(); break;
                    case GenericDataTypes.ULONG: values[i] = BitConverter.ToUInt32(bytes, at).ToString(); break;
                    case GenericDataTypes.FLOAT: values[i] = Text.Format(BitConverter.ToSingle(bytes, at)); break;
                    case GenericDataTypes.DOUBLE: values[i] = Text.Format(BitConverter.ToDouble(bytes, at)); break;
                    case GenericDataTypes.CHAR_STRING: values[i] = Encoding.ASCII.GetString(bytes, at, Size(i)).Split('\0')[0]; break;
                    default: values[i] = Encoding.Unicode.GetString(bytes, at, Size(i)).Split('\0')[0]; break;
                }
            }
            return string.Join("|", values.Select((value, i) => m_labels[i] + ":" + value));
        }

        public void Dispose()
        {
        }
    }

    public class RunHeader
    {
        public string Comment1 { get; set; }
        public string Comment2 { get; set; }
        public int FilterMassPrecision { get; set; }
    }

    public class ErrorLogItemData
    {
        public ErrorLogItemData(double time, string message)
        {
            Time = time;
            Message = message;
        }

        public double Time { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// Where a mass spectrum stands: its number, time, masses and event.
    /// </summary>
    public class ScanIndex
    {
        public ScanIndex()
        {
            ScanTypeIndex = -1;
        }

        public double BasePeakIntensity { get; set; }
        public double BasePeakMass { get; set; }
        public double HighMass { get; set; }
        public double LowMass { get; set; }
        public double StartTime { get; set; }
        public double TIC { get; set; }
        public int CycleNumber { get; set; }
        public int NumberPackets { get; set; }
        public int ScanTypeIndex { get; set; }
        public int ScanNumber { get; set; }
        public int PacketType { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The scan events of a method by segment; an event's number is (segment &lt;&lt; 16) | event.
    /// </summary>
    public class MsScanEvents
    {
        internal readonly Dictionary<int, ScanEvent> Events = new Dictionary<int, ScanEvent>();

        public int Segments { get; set; }

        public bool Insert(ScanEvent scanEvent, int eventNumber, bool recordEventNumInScanEvent)
        {
            if (scanEvent == null || (eventNumber >> 16) >= Segments)
                return false;
            if (recordEventNumInScanEvent)
                scanEvent.ScanTypeIndex = eventNumber;
            Events[eventNumber] = scanEvent;
            return true;
        }
    }

    /// <summary>
    /// Writes a mass spectrometer's data into the RAW file fileName (section MS).
    /// </summary>
    public class VirtualMS
    {
        private const string Section = "MS";
        private readonly RunHeader m_runHeader = new RunHeader { Comment1 = "", Comment2 = "" };
        private readonly Dictionary<string, GenericDataHeader> m_headers = new Dictionary<string, GenericDataHeader>();
        private string m_file;

        public VirtualMS(string fileName, int controllerIndex, bool inAcquisition)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("No RAW file to write to", fileName);
            m_file = fileName;
            Text.Append(m_file, Section, "Controller", controllerIndex, "InAcquisition", inAcquisition);
        }

        private bool Append(params object[] keysAndValues)
        {
            if (m_file == null)
                return false;
            Text.Append(m_file, Section, keysAndValues);
            return true;
        }

        public bool WriteInstIDData(InstID instId)
        {
            if (m_file == null || instId == null)
                return false;
            instId.Write(m_file, Section);
            return true;
        }

        public bool WriteScanEventData(MsScanEvents scanEvents)
        {
            if (scanEvents == null)
                return false;
            var lines = new List<object> { "Segments", scanEvents.Segments };
            foreach (var pair in scanEvents.Events.OrderBy(pair => pair.Key))
                lines.AddRange(new object[] { "Event", Text.Record("Segment", pair.Key >> 16, "Event", pair.Key & 0xFFFF, "Filter", Filter(pair.Value)) });
            return Append(lines.ToArray());
        }

        private static string Filter(ScanEvent scanEvent)
        {
            var filter = new ScanFilter();
            return filter.ScanEventToFilter(scanEvent) ? filter.ToString() : "";
        }

        public bool WriteInstExpectedRunTime(double runTime)
        {
            return Append("ExpectedRunTime", runTime);
        }

        public bool WriteInstMassResolution(double resolution)
        {
            return Append("MassResolution", resolution);
        }

        public RunHeader RunHeaderObject()
        {
            return m_runHeader;
        }

        public bool ReturnRunHeaderObject(RunHeader runHeader)
        {
            return runHeader != null && Append("RunHeader", Text.Record("FilterMassPrecision", runHeader.FilterMassPrecision,
                "Comment1", runHeader.Comment1, "Comment2", runHeader.Comment2));
        }

        private bool WriteHeader(string kind, GenericDataHeader header)
        {
            m_headers[kind] = header;
            return Append(kind + "Header", header == null ? "" : header.Definition());
        }

        public bool WriteTuneDataHeader(GenericDataHeader header)
        {
            return WriteHeader("Tune", header);
        }

        public bool WriteTrailerHeader(GenericDataHeader header)
        {
            return WriteHeader("Trailer", header);
        }

        public bool WriteStatusLogHeader(GenericDataHeader header)
        {
            return WriteHeader("StatusLog", header);
        }

        /// <summary>
        /// A record is read by the header of its kind; false without one.
        /// </summary>
        private bool WriteRecord(string kind, string prefix, IntPtr record)
        {
            GenericDataHeader header;
            if (!m_headers.TryGetValue(kind, out header) || header == null || record == IntPtr.Zero)
                return false;
            return Append(kind, prefix + header.Read(record));
        }

        public bool WriteTuneData(IntPtr record)
        {
            return WriteRecord("Tune", "", record);
        }

        public bool WriteTrailerExtraData(IntPtr record)
        {
            return WriteRecord("Trailer", "", record);
        }

        public bool WriteStatusLog(float retentionTime, IntPtr record)
        {
            return WriteRecord("StatusLog", Text.Record("RetentionTime", retentionTime) + "|", record);
        }

        /// <summary>
        /// The packet's bytes, in hexadecimal.
        /// </summary>
        public bool WriteInstData(IntPtr data, int size, int packetType)
        {
            if (data == IntPtr.Zero || size < 0)
                return false;
            var bytes = new byte[size];
            Marshal.Copy(data, bytes, 0, size);
            return Append("Data", Text.Record("PacketType", packetType, "Size", size, "Bytes", BitConverter.ToString(bytes).Replace("-", "")));
        }

        public bool WriteInstScanIndex(ScanIndex index, ScanEvent scanEvent)
        {
            if (index == null)
                return false;
            return Append("ScanIndex", Text.Record("ScanNumber", index.ScanNumber, "StartTime", index.StartTime, "LowMass", index.LowMass,
                "HighMass", index.HighMass, "TIC", index.TIC, "BasePeakMass", index.BasePeakMass, "BasePeakIntensity", index.BasePeakIntensity,
                "NumberPackets", index.NumberPackets, "PacketType", index.PacketType, "CycleNumber", index.CycleNumber,
                "ScanTypeIndex", index.ScanTypeIndex), "ScanEvent", scanEvent == null ? "" : Filter(scanEvent));
        }

        public bool WriteErrorLog(ErrorLogItemData item)
        {
            return item != null && Append("Error", Text.Record("RetentionTime", item.Time, "Message", item.Message));
        }

        public void Close()
        {
            if (Append("Closed", true))
                m_file = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class UVScanData
    {
        internal double[] Data = new double[0];

        public void WriteData(double[] data)
        {
            Data = data == null ? new double[0] : (double[])data.Clone();
        }
    }

    public class UVScanIndex
    {
        public int NumberOfChannels { get; set; }
        public int PacketType { get; set; }
        public double StartTime { get; set; }
        public double TIC { get; set; }
    }

    /// <summary>
    /// Writes analog channels into the RAW file it attached to (section Analog).
    /// </summary>
    public class VIRawfile
    {
        private const string Section = "Analog";
        private string m_file;

        public bool AttachToRawFile(string fileName, InstrumentType instrument)
        {
            if (m_file != null || !File.Exists(fileName))
                return false;
            m_file = fileName;
            return Append("Instrument", instrument);
        }

        private bool Append(params object[] keysAndValues)
        {
            if (m_file == null)
                return false;
            Text.Append(m_file, Section, keysAndValues);
            return true;
        }

        public bool WriteInstID(InstID instId)
        {
            if (m_file == null || instId == null)
                return false;
            instId.Write(m_file, Section);
            return true;
        }

        public bool WriteExpectedRunTime(double runTime)
        {
            return Append("ExpectedRunTime", runTime);
        }

        public bool WriteRawScanData(UVScanData data, UVScanIndex index)
        {
            if (data == null || index == null)
                return false;
            return Append("ScanIndex", Text.Record("StartTime", index.StartTime, "TIC", index.TIC, "NumberOfChannels", index.NumberOfChannels,
                "PacketType", index.PacketType), "Data", data.Data);
        }

        public void Close()
        {
            if (Append("Closed", true))
                m_file = null;
        }

        /// <summary>
        /// Lets go of the file without closing it: a caller closes first.
        /// </summary>
        public void Dispose()
        {
            m_file = null;
        }
    }
}
