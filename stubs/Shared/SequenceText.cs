// Stand-in code, not the vendor's: the plain text sequence format that the CommonCore and the
// Foundation stand-ins both read. Compiled into each stand-in as a linked file.
//
//   # a comment
//   UserLabel=Study|Client|Laboratory|Company|Phone
//   [Sample]
//   SampleType=Unknown
//   SampleName=Blank 1
//   SampleId=S-001
//   RowNumber=1
//   UserText=a|b|c|d|e
//
// Before the first [Sample] only UserLabel may stand. Each [Sample] starts a row; its keys are
// SampleType (a name or number of the stand-in's SampleType), SampleName, SampleId, Path,
// RawFileName, InstrumentMethodFile, Barcode, Comment, RowNumber and UserText ('|' between the
// user texts). A missing key leaves the field empty; any other line makes the file unreadable.
using System;
using System.Collections.Generic;
using System.IO;

namespace BrimerelFisher.StandIn
{
    internal sealed class SequenceText
    {
        internal static readonly string[] Keys =
        {
            "SampleType", "SampleName", "SampleId", "Path", "RawFileName", "InstrumentMethodFile",
            "Barcode", "Comment", "RowNumber", "UserText"
        };

        internal string[] UserLabels = new string[0];

        internal readonly List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();

        /// <summary>
        /// Throws IOException (or one of the file system's exceptions) when the file can't be read
        /// or isn't in this format.
        /// </summary>
        internal static SequenceText Read(string fileName)
        {
            var result = new SequenceText();
            Dictionary<string, string> row = null;
            int lineNumber = 0;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                lineNumber++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.Equals("[Sample]", StringComparison.OrdinalIgnoreCase))
                {
                    row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    result.Rows.Add(row);
                    continue;
                }
                int equals = line.IndexOf('=');
                string key = equals > 0 ? line.Substring(0, equals).Trim() : null;
                string value = equals > 0 ? line.Substring(equals + 1).Trim() : null;
                if (row == null && "UserLabel".Equals(key, StringComparison.OrdinalIgnoreCase))
                    result.UserLabels = value.Split('|');
                else if (row != null && key != null && Array.Exists(Keys, k => k.Equals(key, StringComparison.OrdinalIgnoreCase)))
                    row[key] = value;
                else
                    throw new InvalidDataException(string.Format("{0}({1}): not a sequence line: {2}", fileName, lineNumber, raw));
            }
            return result;
        }

        internal static string Get(Dictionary<string, string> row, string key)
        {
            string value;
            return row.TryGetValue(key, out value) ? value : "";
        }

        internal static string[] GetUserTexts(Dictionary<string, string> row)
        {
            string value = Get(row, "UserText");
            return value.Length == 0 ? new string[0] : value.Split('|');
        }

        internal static int GetRowNumber(Dictionary<string, string> row)
        {
            string value = Get(row, "RowNumber");
            return value.Length == 0 ? 0 : int.Parse(value);
        }

        /// <summary>
        /// A name or number of TEnum; empty gives the enum's zero value.
        /// </summary>
        internal static TEnum GetSampleType<TEnum>(Dictionary<string, string> row) where TEnum : struct
        {
            string value = Get(row, "SampleType");
            return value.Length == 0 ? default(TEnum) : (TEnum)Enum.Parse(typeof(TEnum), value, true);
        }
    }
}
