// Stand-in code, not the vendor's: a plain replacement of the Foundation IO library, made from what
// the project's Io* wrappers call. The RAW file it writes is a plain text file: a header block that
// RawFile owns (File.* and Sample.* lines, rewritten on each Save), then every value that the
// writers (RawFile.StoreMethod, VirtualMS, VIRawfile) get, appended in order as Section.Key=value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BrimerelFisher.StandIn;

namespace BrimerelFisher.Foundation.IO
{
    public enum OpenFlag { ReadOnly = 0, ReadWrite = 1, CreateUnique = 2, Create = 3 }

    /// <summary>
    /// The RAW file: its creator, its sequence row and its stored methods.
    /// </summary>
    public class RawFile
    {
        private const string Title = "# Stand-in RAW file (plain text), BrimerelFisher.Foundation.IO";
        private OpenFlag m_flag;
        private SequenceRow m_row = new SequenceRow();
        private bool m_changed;

        public string CreatorId { get; set; }

        public string CreatorLogon { get; set; }

        public string FileName { get; private set; }

        public bool ShouldSaveChanges { get; set; }

        public SequenceRow SeqRow
        {
            get { return FileName == null ? null : m_row; }
        }

        /// <summary>
        /// Create replaces the file, CreateUnique picks a free name beside it, ReadOnly and
        /// ReadWrite read an existing one. On false the last Win32 error tells why.
        /// </summary>
        public bool Open(string fileName, OpenFlag flag)
        {
            try
            {
                string path = Path.GetFullPath(fileName);
                if (flag == OpenFlag.Create || flag == OpenFlag.CreateUnique)
                {
                    string dir = Path.GetDirectoryName(path), name = Path.GetFileNameWithoutExtension(path), ext = Path.GetExtension(path);
                    for (int n = 1; flag == OpenFlag.CreateUnique && File.Exists(path); n++)
                        path = Path.Combine(dir, name + "(" + n + ")" + ext);
                    using (var file = new FileStream(path, flag == OpenFlag.Create ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
                    using (var writer = new StreamWriter(file))
                        writer.WriteLine(Title);
                    m_row = new SequenceRow { RawFile = path };
                    m_changed = true;
                }
                else
                {
                    Load(File.ReadAllLines(path));
                }
                FileName = path;
                m_flag = flag;
                return true;
            }
            catch (Exception e)
            {
                Text.SetLastError(Text.Win32Code(e));
                return false;
            }
        }

        private void Load(string[] lines)
        {
            var values = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && (line.StartsWith("File.") || line.StartsWith("Sample.")))
                    values[line.Substring(0, equals)] = line.Substring(equals + 1);
            }
            Func<string, string> get = key => values.ContainsKey(key) ? values[key] : "";
            CreatorId = get("File.CreatorId");
            CreatorLogon = get("File.CreatorLogon");
            m_row = new SequenceRow
            {
                Sample = get("Sample.SampleType").Length == 0 ? SampleType.Unknown : (SampleType)Enum.Parse(typeof(SampleType), get("Sample.SampleType")),
                SampleName = get("Sample.SampleName"), SampleId = get("Sample.SampleId"), Path = get("Sample.Path"),
                RawFile = get("Sample.RawFileName"), InstrumentMethodFile = get("Sample.InstrumentMethodFile"),
                Barcode = get("Sample.Barcode"), Comment = get("Sample.Comment"),
                RowNumber = get("Sample.RowNumber").Length == 0 ? 0 : int.Parse(get("Sample.RowNumber")),
                UserTexts = get("Sample.UserText").Length == 0 ? new string[0] : get("Sample.UserText").Split('|')
            };
        }

        private bool Writable
        {
            get { return FileName != null && m_flag != OpenFlag.ReadOnly; }
        }

        public bool UpdateSequenceRow(SequenceRow row)
        {
            if (!Writable || row == null)
                return false;
            m_row = new SequenceRow(row);
            m_changed = true;
            return true;
        }

        /// <summary>
        /// Copies the method file into the RAW file (a Method.Line for each of its lines) and
        /// deletes the method file.
        /// </summary>
        public bool StoreMethod(string methodFile, string[] descriptions, string[] storageNames)
        {
            if (!Writable || !File.Exists(methodFile))
                return false;
            var lines = new List<object> { "File", methodFile, "StorageNames", storageNames, "Descriptions", descriptions };
            foreach (string line in File.ReadAllLines(methodFile))
                lines.AddRange(new object[] { "Line", line });
            Text.Append(FileName, "Method", lines.ToArray());
            File.Delete(methodFile);
            return true;
        }

        /// <summary>
        /// Rewrites the header block with the creator and the sequence row; the appended values
        /// stay as they are.
        /// </summary>
        public bool Save(bool partial)
        {
            if (!Writable || !File.Exists(FileName))
                return false;
            string[] row =
            {
                m_row.Sample.ToString(), m_row.SampleName, m_row.SampleId, m_row.Path, m_row.RawFile,
                m_row.InstrumentMethodFile, m_row.Barcode, m_row.Comment, m_row.RowNumber.ToString(CultureInfo.InvariantCulture),
                string.Join("|", m_row.UserTexts)
            };
            var lines = new List<string> { Title };
            lines.Add("File.CreatorId=" + CreatorId);
            lines.Add("File.CreatorLogon=" + CreatorLogon);
            lines.Add("File.Saved=" + (partial ? "partial" : "final"));
            for (int i = 0; i < row.Length; i++)
                lines.Add("Sample." + SequenceText.Keys[i] + "=" + row[i]);
            lines.AddRange(File.ReadAllLines(FileName).Skip(1).Where(l => !l.StartsWith("File.") && !l.StartsWith("Sample.")));
            File.WriteAllLines(FileName, lines);
            m_changed = false;
            return true;
        }

        /// <summary>
        /// A reader reloads the header block from the file; a writer saves its changes so that
        /// readers see them.
        /// </summary>
        public bool RefreshViewOfFile()
        {
            if (FileName == null || !File.Exists(FileName))
                return false;
            if (m_flag == OpenFlag.ReadOnly)
            {
                Load(File.ReadAllLines(FileName));
                return true;
            }
            return !m_changed || Save(true);
        }

        /// <summary>
        /// Finishes the file: saves unsaved changes when ShouldSaveChanges is set.
        /// </summary>
        public void Close()
        {
            if (m_changed && ShouldSaveChanges)
                Save(false);
            FileName = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// The plain text lines of the RAW file and the Win32 error of a failed Open.
    /// </summary>
    internal static class Text
    {
        /// <summary>
        /// Appends Section.Key=value for each key/value pair of keysAndValues.
        /// </summary>
        internal static void Append(string fileName, string section, params object[] keysAndValues)
        {
            var lines = new List<string>();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
                lines.Add(section + "." + keysAndValues[i] + "=" + Format(keysAndValues[i + 1]));
            File.AppendAllLines(fileName, lines);
        }

        /// <summary>
        /// name1:value1|name2:value2 ...
        /// </summary>
        internal static string Record(params object[] namesAndValues)
        {
            var parts = new List<string>();
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                parts.Add(namesAndValues[i] + ":" + Format(namesAndValues[i + 1]));
            return string.Join("|", parts);
        }

        internal static string Format(object value)
        {
            if (value == null)
                return "";
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float)
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            var values = value as System.Collections.IEnumerable;
            if (values != null && !(value is string))
                return string.Join("|", values.Cast<object>().Select(Format));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static int Win32Code(Exception e)
        {
            if (e is UnauthorizedAccessException) return 5;
            if (e is DirectoryNotFoundException) return 3;
            if (e is FileNotFoundException) return 2;
            if (e is PathTooLongException) return 206;
            if (e is ArgumentException || e is NotSupportedException) return 123;
            if ((e.HResult & 0xFFFF0000) == 0x80070000) return e.HResult & 0xFFFF;
            return e is IOException ? 80 : 13; // the file exists (CreateUnique); not a RAW file's text
        }

        [DllImport("kernel32", EntryPoint = "SetLastError", SetLastError = true)]
        private static extern void Win32SetLastError(int code);

        /// <summary>
        /// Sets what Marshal.GetLastWin32Error returns: through kernel32 on Windows, through
        /// Mono's own setter elsewhere.
        /// </summary>
        internal static void SetLastError(int code)
        {
            try
            {
                Win32SetLastError(code);
                return;
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            MethodInfo set = typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (set != null)
                set.Invoke(null, new object[] { code });
        }
    }
}
