// Stand-in code, not the vendor's: the plain text raw file that the CommonCore writer stand-in
// writes. One RawFile per file name in this process; the raw file writer and the device writers
// made for that name add their sections to it, and every change rewrites the whole file:
//   header lines, [FileHeader], [SampleRow], [InstrumentMethod], then one section per device
//   ([MassSpec 1], [Analog 1], ...) with its records in the order they came.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrimerelFisher.CommonCore.RawFileWriter
{
    internal sealed class RawFile
    {
        private static readonly Dictionary<string, RawFile> Open = new Dictionary<string, RawFile>(StringComparer.OrdinalIgnoreCase);

        internal string FileName;
        internal readonly List<string> Header = new List<string>();
        internal readonly List<string> Sample = new List<string>();
        internal readonly List<string> Method = new List<string>();
        internal string Saved = "no";
        private readonly string m_earlier;
        private readonly List<KeyValuePair<string, List<string>>> m_devices = new List<KeyValuePair<string, List<string>>>();

        private RawFile(string fileName, string earlier)
        {
            FileName = fileName;
            m_earlier = earlier;
        }

        /// <summary>
        /// A new raw file: with permitRenaming an existing file is kept and the first free name
        /// NAME(1).EXT, NAME(2).EXT ... is taken; without it the file is replaced.
        /// </summary>
        internal static RawFile Create(string fileName, bool permitRenaming)
        {
            string full = Path.GetFullPath(fileName);
            lock (Open)
            {
                string dir = Path.GetDirectoryName(full), name = Path.GetFileNameWithoutExtension(full), ext = Path.GetExtension(full);
                for (int n = 1; permitRenaming && (File.Exists(full) || Open.ContainsKey(full)); n++)
                    full = Path.Combine(dir, name + "(" + n + ")" + ext);
                var result = new RawFile(full, null);
                Open[full] = result;
                if (result.Save())
                    return result;
                Open.Remove(full);
                return null;
            }
        }

        /// <summary>
        /// The raw file of that name for a device writer: the one being written in this process,
        /// or else the file on disk, whose text is kept and the device's section added after it.
        /// </summary>
        internal static RawFile ForDevice(string fileName)
        {
            string full = Path.GetFullPath(fileName);
            lock (Open)
            {
                RawFile result;
                if (!Open.TryGetValue(full, out result))
                    Open[full] = result = new RawFile(full, File.Exists(full) ? File.ReadAllText(full) : null);
                return result;
            }
        }

        internal void Close()
        {
            lock (Open)
            {
                RawFile open;
                if (Open.TryGetValue(FileName, out open) && open == this)
                    Open.Remove(FileName);
            }
        }

        internal void Rename(string fileName)
        {
            string full = Path.GetFullPath(fileName);
            lock (Open)
            {
                Close();
                if (File.Exists(FileName))
                    File.Delete(FileName);
                FileName = full;
                Open[full] = this;
            }
            Save();
        }

        internal List<string> AddDevice(string kind)
        {
            lock (this)
            {
                int n = 1;
                for (int at = 0; m_earlier != null && (at = m_earlier.IndexOf("\n[" + kind + " ", at) + 1) > 0; )
                    n++;
                foreach (var device in m_devices)
                    if (device.Key.StartsWith(kind + " "))
                        n++;
                var lines = new List<string>();
                m_devices.Add(new KeyValuePair<string, List<string>>(kind + " " + n, lines));
                return lines;
            }
        }

        /// <summary>
        /// Adds a record to a device's section and writes the file; false when it can't be written.
        /// </summary>
        internal bool Add(List<string> device, string record)
        {
            lock (this)
            {
                device.Add(record);
                return Save();
            }
        }

        internal bool Save()
        {
            lock (this)
            {
                var text = new StringBuilder();
                if (m_earlier != null)
                    text.Append(m_earlier);
                else
                {
                    text.AppendLine("# Raw file written by the BrimerelFisher.CommonCore stand-in (plain text)");
                    text.AppendLine("RawFileName=" + FileName);
                    text.AppendLine("Saved=" + Saved);
                    Section(text, "FileHeader", Header);
                    Section(text, "SampleRow", Sample);
                    Section(text, "InstrumentMethod", Method);
                }
                foreach (var device in m_devices)
                    Section(text, device.Key, device.Value);
                try
                {
                    File.WriteAllText(FileName, text.ToString());
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        private static void Section(StringBuilder text, string name, List<string> lines)
        {
            text.AppendLine("[" + name + "]");
            foreach (string line in lines)
                text.AppendLine(line);
        }
    }
}
