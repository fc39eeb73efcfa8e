using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace Brimerel.Prometheus.IoWrapper.Tests
{
    /// <summary>
    /// The jobs on the Foundation backend (IoWrapper over the Foundation stand-in), read back from
    /// what the stand-in wrote.
    /// </summary>
    public class FoundationTests
    {
        private static string[] RunWithFoundation(Func<object> body)
        {
            using (var box = new Sandbox())
            {
                box.Place("app", Sandbox.Foundation);
                box.SetRegistry(@"SOFTWARE\Wow6432Node\Brimerel Scientific\Global", "ProductVersion", "7.1");
                return (string[])box.Run(body);
            }
        }

        /// <summary>
        /// Each part appears in text, after the one before it.
        /// </summary>
        private static void AssertInOrder(string text, params string[] parts)
        {
            // at is where the next search starts; it moves past the end of each match, so parts
            // may not overlap. For example, in "abb" the parts "ab","b" pass, but "ab","a" fail
            // because the search for "a" starts at position 2.
            int at = 0;
            foreach (string part in parts)
            {
                int found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "missing after position " + at + ": " + part + "\n" + text);
                at = found + part.Length;
            }
        }

        [Fact]
        public void PreferredFoundationWinsWhenBothStandInsArePlaced()
        {
            using (var box = new Sandbox())
            {
                box.Place("app", Sandbox.CommonCore);
                box.Place("app", Sandbox.Foundation);
                box.SetRegistry(Sandbox.SettingsKey, "Preferred IoSystem3134", "Foundation");
                var result = (string[])box.Run(() => Describe());
                Assert.Equal("IoWrapper", result[0]);
            }
        }

        /// <summary>
        /// Returns the wrapper's type name, its description, the registry ProductVersion and the IO
        /// assembly version, in that order; callers index into this array.
        /// </summary>
        private static object Describe()
        {
            WrapperBase io = WrapperBase.Singleton;
            return new[] { io.GetType().Name, io.GetSystemDescription(), AssemblyHelper.FoundationVersion, AssemblyHelper.IoAssemblyVersion.ToString() };
        }

        [Fact]
        public void DescribesTheBackend()
        {
            string[] result = RunWithFoundation(() => Describe());
            Assert.Equal("IoWrapper", result[0]);
            // The description is the loaded IO assembly's path followed by its version in
            // parentheses; only the end is fixed, because the root is a fresh temporary folder.
            Assert.EndsWith(Path.Combine("app", "BrimerelFisher.Foundation.IO_x64.dll") + "(1.0.0.0)", result[1]);
            // "7.1" is the ProductVersion set by RunWithFoundation, read back through
            // AssemblyHelper.FoundationVersion.
            Assert.Equal(new[] { "7.1", "1.0.0.0" }, result.Skip(2));
        }

        [Fact]
        public void WritesARawFile()
        {
            string[] result = RunWithFoundation(() => WriteRawFile());
            // The positions follow the array that WriteRawFile returns: updated, name read back,
            // stored, method file still present (expected False), refreshed, saved, Disposed.
            // Index 7 is the raw file name and index 8 is the file's text.
            Assert.Equal(new[] { "True", "Blank 1", "True", "False", "True", "True", "True" }, result.Take(7));
            Assert.EndsWith("out.raw", result[7]);
            // The logon was set to 26 letters, but the expected text holds only the first 24. The
            // method file's two lines come back as separate Method.Line entries after its storage
            // names and descriptions.
            AssertInOrder(result[8], "File.CreatorId=tester\n", "File.CreatorLogon=abcdefghijklmnopqrstuvwx\n", "File.Saved=final\n",
                "Sample.SampleType=QC\n", "Sample.SampleName=Blank 1\n", "Sample.SampleId=S-001\n", "Sample.RowNumber=3\n",
                "Method.File=", "method.meth\n", "Method.StorageNames=Pump|Oven\n", "Method.Descriptions=LC pump|Column oven\n",
                "Method.Line=flow=0.3\n", "Method.Line=oven=40\n");
        }

        private static object WriteRawFile()
        {
            string root = Sandbox.Get<string>("root");
            string method = Path.Combine(root, "method.meth");
            // Each line written here should appear as one Method.Line entry in the raw file's
            // text.
            File.WriteAllText(method, "flow=0.3\noven=40\n");
            WrapperBase io = WrapperBase.Singleton;
            IwIRawFileWriter raw = io.CreateRawFileWriter(Path.Combine(root, "out.raw"));
            IwFileHeader header = io.CreateFileHeader();
            header.WhoCreatedId = "tester";
            header.WhoCreatedLogon = "abcdefghijklmnopqrstuvwxyz";
            raw.UpdateFileHeader(header);
            IwSampleInformation sample = io.CreateSampleInformation();
            sample.SampleName = "Blank 1";
            sample.SampleId = "S-001";
            sample.SampleType = SampleType.QC;
            sample.RowNumber = 3;
            bool updated = raw.UpdateSequenceRow(sample);
            // Reads the row back through SeqRow to check that UpdateSequenceRow took the sample.
            string sampleName = raw.SeqRow.SampleName;
            bool stored = raw.StoreInstrumentMethod(method, new[] { "Pump", "Oven" }, new[] { "LC pump", "Column oven" });
            // The test expects this to be False, so the method file no longer exists at its path
            // once it is stored.
            bool methodLeft = File.Exists(method);
            string name = raw.RawFileName;
            bool refreshed = raw.RefreshViewOfFile();
            bool saved = raw.SaveRawFile(false);
            // Disposed is read after Dispose, and the test expects True.
            raw.Dispose();
            // "" + bool gives "True" or "False". The file is read through the name the writer
            // reports, not the path passed in.
            return new[] { "" + updated, sampleName, "" + stored, "" + methodLeft, "" + refreshed, "" + saved, "" + raw.Disposed, name, File.ReadAllText(name) };
        }

        [Fact]
        public void WritesMassSpecData()
        {
            string[] result = RunWithFoundation(() => WriteMassSpecData());
            // The first nine results are the nine bools collected in done; index 9 is the file
            // text.
            Assert.Equal(Enumerable.Repeat("True", 9), result.Take(9));
            // The expected text has the run header twice, first with an empty Comment1 and then
            // with "first". The Tune, Trailer and StatusLog lines decode the raw byte arrays using
            // the header layouts given to PrepareForRun.
            AssertInOrder(result[9], "MS.Controller=-1\n", "MS.InAcquisition=True\n", "MS.InstName=Orbit\n", "MS.InstModel=X1\n",
                "MS.Segments=1\n", "MS.Event=Segment:0|Event:0|Filter:FTMS + p EI Full ms\n", "MS.ExpectedRunTime=12.5\n", "MS.MassResolution=0.5\n",
                "MS.RunHeader=FilterMassPrecision:4|Comment1:|Comment2:\n", "MS.RunHeader=FilterMassPrecision:4|Comment1:first|Comment2:\n", "MS.TuneHeader=Spray:FLOAT:0|Mode:CHAR_STRING:4\n",
                "MS.TrailerHeader=Charge:LONG:0\n", "MS.StatusLogHeader=Vacuum:DOUBLE:2|Ok:YESNO:0\n",
                "MS.ScanIndex=ScanNumber:7|StartTime:0.25|LowMass:100|HighMass:1000|TIC:5000|BasePeakMass:524.25|BasePeakIntensity:800|"
                + "NumberPackets:1|PacketType:20|CycleNumber:2|ScanTypeIndex:-1\n", "MS.ScanEvent=FTMS + p EI Full ms\n",
                "MS.Data=PacketType:20|Size:4|Bytes:01020304\n", "MS.Data=PacketType:21|Size:2|Bytes:FF00\n", "MS.Tune=Spray:3.5|Mode:ESI\n",
                "MS.Trailer=Charge:2\n", "MS.StatusLog=RetentionTime:1.5|Vacuum:1E-05|Ok:Yes\n", "MS.Error=RetentionTime:2|Message:arc\n", "MS.Closed=True\n");
        }

        private static object WriteMassSpecData()
        {
            string file = Path.Combine(Sandbox.Get<string>("root"), "ms.raw");
            WrapperBase io = WrapperBase.Singleton;
            var done = new List<bool>();
            // Both writers target the same file, and the using blocks dispose the mass-spec writer
            // first, then the raw writer. The file is read only after both are disposed, which is
            // when MS.Closed is expected.
            using (IwIRawFileWriter raw = io.CreateRawFileWriter(file))
            using (IwIMassSpecDeviceWriter ms = io.CreateMassSpecWriter(file))
            {
                IwInstrumentData instrument = io.CreateInstrumentData();
                instrument.Name = "Orbit";
                instrument.Model = "X1";
                IwMassSpecGenericHeaders headers = io.CreateMassSpecGenericHeaders();
                headers.TuneHeader = new[] { io.CreateHeaderItem("Spray", GenericDataTypes.FLOAT), io.CreateHeaderItem("Mode", GenericDataTypes.CHAR_STRING, 4) };
                headers.TrailerExtraHeader = new[] { io.CreateHeaderItem("Charge", GenericDataTypes.LONG) };
                headers.StatusLogHeader = new[] { io.CreateHeaderItem("Vacuum", GenericDataTypes.DOUBLE, 2, true), io.CreateHeaderItem("Ok", GenericDataTypes.YESNO) };
                IwMassSpecRunHeaderInfo run = io.CreateMassSpecRunHeaderInfo();
                run.ExpectedRunTime = 12.5;
                run.MassResolution = 0.5;
                run.Precision = 4;
                run.Comment1 = "first";
                IwScanEventBuilder scanEvent = io.CreateScanEventBuilder();
                scanEvent.MassAnalyzer = MassAnalyzerType.MassAnalyzerFTMS;
                scanEvent.Polarity = PolarityType.Positive;
                scanEvent.ScanData = ScanDataType.Profile;
                scanEvent.ScanMode = ScanModeType.Full;
                scanEvent.MSOrder = MSOrderType.Ms;
                IwScanEventsBuilder events = io.CreateScanEventsBuilder();
                events.AddSegment(new[] { scanEvent });
                // PrepareForRun comes first because the headers it passes set the byte layouts for
                // the tune, trailer and status-log records written below.
                done.Add(ms.PrepareForRun(instrument, headers, run, events));

                IwScanStatistics statistics = io.CreateScanStatistics();
                statistics.ScanNumber = 7;
                statistics.StartTime = 0.25;
                statistics.LowMass = 100;
                statistics.HighMass = 1000;
                statistics.TIC = 5000;
                statistics.BasePeakMass = 524.25;
                statistics.BasePeakIntensity = 800;
                statistics.PacketCount = 1;
                statistics.PacketType = 20;
                statistics.CycleNumber = 2;
                done.Add(ms.WriteInstScanIndex(statistics, scanEvent));
                done.Add(ms.WriteInstData(new byte[] { 1, 2, 3, 4 }, SpectrumPacketType.FtCentroid));
                // Pinning keeps the array at a fixed address while WriteInstData reads it through
                // the pointer; the handle is freed right after.
                GCHandle pinned = GCHandle.Alloc(new byte[] { 255, 0 }, GCHandleType.Pinned);
                done.Add(ms.WriteInstData(pinned.AddrOfPinnedObject(), 2, SpectrumPacketType.FtProfile));
                pinned.Free();
                // The bytes are a 4-byte float followed by 4 characters, matching the FLOAT and
                // the 4-long CHAR_STRING tune items; the trailing zero pads "ESI" to 4.
                done.Add(ms.WriteTuneData(BitConverter.GetBytes(3.5f).Concat(new byte[] { (byte)'E', (byte)'S', (byte)'I', 0 }).ToArray()));
                // BitConverter.GetBytes(2) gives the 4 bytes of an int, which the LONG Charge item
                // reads as 2.
                done.Add(ms.WriteTrailerExtraData(BitConverter.GetBytes(2)));
                // An 8-byte double, then one byte for the YESNO item; 1 is expected to come back
                // as "Yes".
                done.Add(ms.WriteStatusLog(1.5f, BitConverter.GetBytes(1e-5).Concat(new byte[] { 1 }).ToArray()));
                done.Add(ms.WriteErrorLog(2f, "arc"));
                done.Add(raw.SaveRawFile(false));
            }
            // The bools come first, then the file text as the last element.
            return done.Select(d => "" + d).Concat(new[] { File.ReadAllText(file) }).ToArray();
        }

        [Fact]
        public void WritesAnalogData()
        {
            string[] result = RunWithFoundation(() => WriteAnalogData());
            // Five bools: info, run time, status header and comments together, data, and save.
            Assert.Equal(Enumerable.Repeat("True", 5), result.Take(5));
            AssertInOrder(result[5], "Analog.Instrument=MassSpecAnalog\n", "Analog.InstName=UV 2\n", "Analog.AbsorbanceUnits=MilliAbsorbanceUnits\n",
                "Analog.ChannelLabels=A|B\n", "Analog.ExpectedRunTime=10\n", "Analog.ScanIndex=StartTime:0.5|TIC:3.25|NumberOfChannels:2|PacketType:13\n", "Analog.Data=1|2.25\n",
                "Analog.Closed=True\n");
        }

        private static object WriteAnalogData()
        {
            string file = Path.Combine(Sandbox.Get<string>("root"), "analog.raw");
            WrapperBase io = WrapperBase.Singleton;
            var done = new List<bool>();
            using (IwIRawFileWriter raw = io.CreateRawFileWriter(file))
            using (IwIAnalogDeviceWriter analog = io.CreateMsAnalogWriter(file))
            {
                IwInstrumentData instrument = io.CreateInstrumentData();
                instrument.Name = "UV 2";
                instrument.ChannelLabels = new[] { "A", "B" };
                instrument.Units = DataUnits.MilliAbsorbanceUnits;
                done.Add(analog.WriteInstrumentInfo(instrument));
                done.Add(analog.WriteInstExpectedRunTime(10));
                // && means WriteInstComments runs only if the empty status-log header was
                // accepted; both must succeed for this entry to be True.
                done.Add(analog.WriteStatusLogHeader(new IwHeaderItem[0]) && analog.WriteInstComments(null, ""));
                IwAnalogScanIndex index = io.CreateAnalogScanIndex();
                index.NumberOfChannels = 2;
                index.StartTime = 0.5;
                index.TIC = 3.25;
                // Two values for NumberOfChannels = 2; they come back as "Analog.Data=1|2.25".
                done.Add(analog.WriteInstData(new[] { 1, 2.25 }, index));
                done.Add(raw.SaveRawFile(false));
            }
            return done.Select(d => "" + d).Concat(new[] { File.ReadAllText(file) }).ToArray();
        }

        [Fact]
        public void BuildsAScanEventAndItsFilterString()
        {
            // In the expected filter, the precursor 500.12345 shows at four decimals as 500.1235
            // with "@hcd35.00", because CollisionEnergyValid is set. The cid stage shows no energy
            // because its flag is left unset. Both mass ranges appear in the bracket, and Off
            // tri-states appear with a "!" prefix.
            string[] result = RunWithFoundation(() => FilterString());
            Assert.Equal(new[]
            {
                "FTMS + p ESI dependent !electroncapturedissociation !lock wideband Full ms2 500.1235@hcd35.00 600.0000@cid [100.0000-1000.0000, 1200.0000-1500.0000]",
                "Positive|Off|On|Off|2|2|101.5|12.5"
            }, result);
        }

        private static object FilterString()
        {
            WrapperBase io = WrapperBase.Singleton;
            IwScanEventBuilder scanEvent = io.CreateScanEventBuilder();
            scanEvent.MassAnalyzer = MassAnalyzerType.MassAnalyzerFTMS;
            scanEvent.Polarity = PolarityType.Positive;
            scanEvent.ScanData = ScanDataType.Profile;
            scanEvent.IonizationMode = IonizationModeType.ElectrosprayIonization;
            scanEvent.Dependent = TriState.On;
            scanEvent.ElectronCaptureDissociation = TriState.Off;
            scanEvent.Lock = TriState.Off;
            scanEvent.Wideband = TriState.On;
            scanEvent.ScanMode = ScanModeType.Full;
            scanEvent.MSOrder = MSOrderType.Ms2;
            scanEvent.AddMassRange(io.CreateRange(100, 1000));
            scanEvent.AddMassRanges(new[] { io.CreateRange(1200, 1500) });
            scanEvent.AddMassCalibrators(new[] { 101.5, 202.5 });
            scanEvent.AddSourceFragmentationMassRange(io.CreateRange(50, 60));
            scanEvent.AddSourceFragmentationValue(12.5);
            scanEvent.CompensationVoltType = CompensationVoltageType.SingleValue;
            IwMsReaction hcd = io.CreateMsReaction();
            hcd.PrecursorMass = 500.12345;
            hcd.ActivationType = ActivationType.HigherEnergyCollisionalDissociation;
            hcd.CollisionEnergy = 35;
            hcd.CollisionEnergyValid = true;
            IwMsReaction cid = io.CreateMsReaction();
            cid.PrecursorMass = 600;
            cid.ActivationType = ActivationType.CollisionInducedDissociation;
            cid.CollisionEnergy = 20;
            scanEvent.AddMsStages(new[] { io.CreateMsStage(new List<IwMsReaction> { hcd }), io.CreateMsStage(new List<IwMsReaction> { cid }) });
            // The builder goes by ref, so the properties read afterwards come from whatever
            // scanEvent holds when the call returns.
            string filter = io.GetFilterString(ref scanEvent);
            return new[]
            {
                filter,
                string.Join("|", scanEvent.Polarity, scanEvent.ElectronCaptureDissociation, scanEvent.Wideband, scanEvent.Lock,
                    scanEvent.MassRangeCount, "" + (int)scanEvent.MSOrder, scanEvent.GetMassCalibrator(0), 12.5)
            };
        }

        [Fact]
        public void ReadsASequenceFile()
        {
            string[] result = RunWithFoundation(() => ReadSequence());
            // The second sample sets only SampleName; its other fields come back empty, with
            // SampleType Unknown and RowNumber 0. User text index 2 is empty even for the first
            // row, which gave only two parts.
            Assert.Equal(new[]
            {
                "Study|Client", "QC|Blank 1|S-001|/data|b1.raw|m.meth|BC7|first row|4|a|b|", "Unknown|Sample 2|||||||0|||", "True"
            }, result);
        }

        private static object ReadSequence()
        {
            string file = Path.Combine(Sandbox.Get<string>("root"), "run.sld");
            // The "#" line is skipped, and UserLabel before the first [Sample] holds the
            // sequence's labels. Each [Sample] line starts a new row made of the key=value lines
            // below it.
            File.WriteAllLines(file, new[]
            {
                "# two samples", "UserLabel=Study|Client", "[Sample]", "SampleType=QC", "SampleName=Blank 1", "SampleId=S-001", "Path=/data",
                "RawFileName=b1.raw", "InstrumentMethodFile=m.meth", "Barcode=BC7", "Comment=first row", "RowNumber=4", "UserText=a|b",
                "[Sample]", "SampleName=Sample 2"
            });
            using (IwSequenceFile sequence = WrapperBase.Singleton.OpenSequenceFile(file))
            {
                var rows = new List<string> { string.Join("|", sequence.GetUserLabels()) };
                for (int i = 0; i < 2; i++)
                {
                    IwSampleInformation row = sequence.GetRow(i);
                    rows.Add(string.Join("|", row.SampleType, row.SampleName, row.SampleId, row.Path, row.RawFileName, row.InstrumentMethodFile,
                        row.Barcode, row.Comment, row.RowNumber, row.GetUserText(0), row.GetUserText(1), row.GetUserText(2)));
                }
                // Asking for a row past the last one is expected to give null rather than throw.
                rows.Add("" + (sequence.GetRow(2) == null));
                return rows.ToArray();
            }
        }

        [Fact]
        public void UnreadableSequenceGivesIOExceptionAndUncreatableRawFileGivesWin32Exception()
        {
            string[] result = RunWithFoundation(() => Failures());
            // A missing file and a malformed file should both raise IOException. A raw writer in a
            // missing folder should raise Win32Exception with NativeErrorCode 3.
            Assert.Equal(new[] { typeof(IOException).FullName, typeof(IOException).FullName, typeof(Win32Exception).FullName + " 3" }, result);
        }

        private static object Failures()
        {
            string root = Sandbox.Get<string>("root");
            string notASequence = Path.Combine(root, "bad.sld");
            File.WriteAllText(notASequence, "not a sequence line\n");
            var result = new List<string>();
            // The try sits inside the loop, so the malformed file is still tried after the missing
            // one fails.
            foreach (string file in new[] { Path.Combine(root, "missing.sld"), notASequence })
            {
                try
                {
                    WrapperBase.Singleton.OpenSequenceFile(file);
                    // Reached only if opening succeeds; "opened" then breaks the expected list.
                    result.Add("opened");
                }
                catch (Exception e)
                {
                    result.Add(e.GetType().FullName);
                }
            }
            try
            {
                // Only Win32Exception is caught here; any other exception type escapes the body
                // and fails the run.
                WrapperBase.Singleton.CreateRawFileWriter(Path.Combine(root, "no-such-folder", "out.raw"));
                result.Add("created");
            }
            catch (Win32Exception e)
            {
                result.Add(e.GetType().FullName + " " + e.NativeErrorCode);
            }
            return result.ToArray();
        }
    }
}
