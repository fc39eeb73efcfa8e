using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Brimerel.Prometheus.IoWrapper.Tests
{
    /// <summary>
    /// Jobs 2 to 7 on the CommonCore backend, with its stand-ins beside the program, and the rules
    /// they rest on. Each reads back what the stand-in wrote.
    /// </summary>
    public class CommonCoreTests
    {
        /// <summary>
        /// Data holds key/value pairs flattened as key then value; a trailing key with no value is
        /// skipped by the i + 1 bound. The returned pair of box.App and the helper's result is
        /// built inside the using block, so both are taken before the sandbox is disposed.
        /// </summary>
        private static object RunCommonCore(Func<object> body, params string[] data)
        {
            using (var box = new Sandbox())
            {
                box.Place("app", Sandbox.CommonCore);
                // The describe test expects this value, 3.1.4, back from
                // AssemblyHelper.FoundationVersion.
                box.SetRegistry(@"SOFTWARE\Wow6432Node\Brimerel Scientific\Global", "ProductVersion", "3.1.4");
                for (int i = 0; i + 1 < data.Length; i += 2)
                    box.Set(data[i], data[i + 1]);
                object result = box.Run(body);
                return new object[] { box.App, result };
            }
        }

        /// <summary>
        /// Builds a path under the string the sandbox holds for "root"; every job names its files
        /// through this.
        /// </summary>
        private static string Root(string name)
        {
            return Path.Combine(Sandbox.Get<string>("root"), name);
        }

        /// <summary>
        /// Assumes run came from RunCommonCore and that the helper returned a string array; any
        /// other shape fails with an InvalidCastException.
        /// </summary>
        private static string[] Result(object run, out string app)
        {
            app = (string)((object[])run)[0];
            return (string[])((object[])run)[1];
        }

        [Fact]
        public void DescribesTheCommonCoreBackend()
        {
            string app;
            string[] r = Result(RunCommonCore(() => Describe()), out app);
            Assert.Equal("CcWrapper", r[0]);
            // The system description is expected as the full path of the writer assembly inside
            // the app folder, followed by its version in parentheses.
            Assert.Equal(Path.Combine(app, "BrimerelFisher.CommonCore.RawFileWriter.dll") + "(1.0.0.0)", r[1]);
            Assert.Equal("3.1.4", r[2]);
            Assert.Equal("", r[3]); // IoAssemblyVersion belongs to the Foundation backend
        }

        /// <summary>
        /// Convert.ToString turns a null into an empty string, which is what the fourth assertion
        /// relies on when no IoAssemblyVersion is set.
        /// </summary>
        private static string[] Describe()
        {
            WrapperBase io = WrapperBase.Singleton;
            return new[]
            {
                io.GetType().Name, io.GetSystemDescription(), AssemblyHelper.FoundationVersion,
                Convert.ToString(AssemblyHelper.IoAssemblyVersion)
            };
        }

        [Fact]
        public void WritesARawFile()
        {
            string app;
            string[] r = Result(RunCommonCore(() => WriteRawFile()), out app);
            string text = r[0];
            Assert.Contains("RawFileName=" + r[1], text);
            Assert.Contains("Saved=final", text);
            // Sections are matched as exact \n-separated blocks, so the key order inside
            // [FileHeader], [SampleRow] and [InstrumentMethod] matters, not just the values.
            Assert.Contains("[FileHeader]\nWhoCreatedId=tester\nWhoCreatedLogon=lab\nFileDescription=job 3\n", text);
            // UserText=|||| is five empty user texts joined by '|', since the row sets none.
            Assert.Contains("[SampleRow]\nSampleType=Blank\nSampleName=Blank 1\nSampleId=S-1\nPath=C:\\data\nRawFileName=b1.raw\n" +
                "InstrumentMethodFile=m.meth\nBarcode=BC7\nComment=first\nRowNumber=4\nUserText=||||\n", text);
            // The storage names and descriptions are joined by '|' in the order passed, and each
            // line of the method file follows with a "| " prefix.
            Assert.Contains("[InstrumentMethod]\nPath=" + r[2] + "\nStorageNames=MS|LC\nDescriptions=mass spec|pump\n| line 1\n| line 2\n", text);
            // In order: SeqRow still readable after Dispose, every store step succeeded, Disposed
            // False before and True after Dispose, and job3.raw gone after the rename.
            Assert.Equal(new[] { "Blank 1", "True", "False", "True", "True" }, new[] { r[3], r[4], r[5], r[6], r[7] });
        }

        private static string[] WriteRawFile()
        {
            WrapperBase io = WrapperBase.Singleton;
            string method = Root("job3.meth");
            // The method file is written first because StoreInstrumentMethod is given its path and
            // its two lines are expected in the raw file.
            File.WriteAllText(method, "line 1\nline 2\n");
            IwIRawFileWriter raw = io.CreateRawFileWriter(Root("job3.raw"), false);
            IwFileHeader header = io.CreateFileHeader();
            header.WhoCreatedId = "tester";
            header.WhoCreatedLogon = "lab";
            header.FileDescription = "job 3";
            raw.UpdateFileHeader(header);
            IwSampleInformation row = io.CreateSampleInformation();
            row.SampleType = SampleType.Blank;
            row.SampleName = "Blank 1";
            row.SampleId = "S-1";
            row.Path = @"C:\data";
            row.RawFileName = "b1.raw";
            row.InstrumentMethodFile = "m.meth";
            row.Barcode = "BC7";
            row.Comment = "first";
            row.RowNumber = 4;
            // The && chain stops at the first call that returns false and skips the rest, so
            // stored is true only if every call ran and succeeded.
            bool stored = raw.UpdateSequenceRow(row) &&
                raw.StoreInstrumentMethod(method, new[] { "MS", "LC" }, new[] { "mass spec", "pump" }) && raw.RefreshViewOfFile();
            // The test expects job3.raw to be gone once the file is saved under this new name.
            raw.RawFileName = Root("job3-renamed.raw");
            // Unlike the chain above, &= still calls SaveRawFile when stored is already false.
            stored &= raw.SaveRawFile(false);
            // Read after saving, so the file read back is the one under the new name.
            string name = raw.RawFileName;
            // Captured before Dispose so the test can check that Disposed changes from False to
            // True.
            bool before = raw.Disposed;
            raw.Dispose();
            return new[]
            {
                File.ReadAllText(name).Replace("\r", ""), name, method, raw.SeqRow.SampleName, stored.ToString(), before.ToString(),
                raw.Disposed.ToString(), (!File.Exists(Root("job3.raw"))).ToString()
            };
        }

        [Fact]
        public void WritesMassSpecData()
        {
            string app;
            string text = Result(RunCommonCore(() => WriteMassSpecData()), out app)[0];
            // The instrument fields are expected first under [MassSpec 1]; the ScanEvents line
            // holds the filter string of the single segment, in braces.
            Assert.Contains("[MassSpec 1]\nInstrumentInfo: Name=Orbit; Model=M1; SerialNumber=42;", text);
            // Each header item reads Name:Type:Precision, with 0 where CreateHeaderItem got no
            // precision, as for Fill and Pump, and items are joined by '|'.
            Assert.Contains("\nTuneHeader: Voltage:DOUBLE:2|Mode:CHAR_STRING:4\nTrailerExtraHeader: Fill:LONG:0\n" +
                "StatusLogHeader: Pump:ONOFF:0\nRunHeader: Comment1=run; Comment2=two; ExpectedRunTime=5; MassResolution=0.5; Precision=3\n" +
                "ScanEvents: {FTMS + p EI Full ms [100.0000-900.0000]}\n", text);
            // The tune records show Voltage with the header's precision 2, so 3.5 becomes 3.50,
            // and Mode as the text before the zero byte; status bytes 1 and 0 print as On and Off.
            Assert.Contains("\nScanIndex: ScanNumber=7; StartTime=1.5; TIC=300; BasePeakMass=200.5; BasePeakIntensity=100; " +
                "LowMass=100; HighMass=900; PacketCount=2; PacketType=21; ScanEventNumber=1; SegmentNumber=1; CycleNumber=3; " +
                "ScanType=full; Event=FTMS + p EI Full ms [100.0000-900.0000]\n" +
                "InstData: PacketType=FtProfile; Values=200.5 100 300.25 200\n" +
                "InstData: PacketType=FtCentroid; Values=150 75\n" +
                "Tune: Voltage=3.50; Mode=pos\nTune: Voltage=1.25; Mode=neg\nTrailer: Fill=1234\n" +
                "StatusLog: RT=1.5; Pump=On\nStatusLog: RT=1.75; Pump=Off\nErrorLog: RT=2; pump pressure low\n", text);
        }

        /// <summary>
        /// Calls PrepareForRun first, then the scan index, two data packets, two tune records, one
        /// trailer record and the logs. Each IntPtr overload is used alongside its byte-array form.
        /// </summary>
        private static string[] WriteMassSpecData()
        {
            WrapperBase io = WrapperBase.Singleton;
            string file = Root("job4.raw");
            // The raw file writer for the same path is opened before the mass spec writer and
            // disposed after it.
            IwIRawFileWriter raw = io.CreateRawFileWriter(file, false);
            IwIMassSpecDeviceWriter ms = io.CreateMassSpecWriter(file);
            IwInstrumentData instrument = io.CreateInstrumentData();
            instrument.Name = "Orbit";
            instrument.Model = "M1";
            instrument.SerialNumber = "42";
            IwMassSpecGenericHeaders headers = io.CreateMassSpecGenericHeaders();
            // Each tune record is built to match this layout: an 8-byte double, then 4 bytes of
            // text, 12 bytes in all.
            headers.TuneHeader = new[] { io.CreateHeaderItem("Voltage", GenericDataTypes.DOUBLE, 2), io.CreateHeaderItem("Mode", GenericDataTypes.CHAR_STRING, 4) };
            headers.TrailerExtraHeader = new[] { io.CreateHeaderItem("Fill", GenericDataTypes.LONG) };
            headers.StatusLogHeader = new[] { io.CreateHeaderItem("Pump", GenericDataTypes.ONOFF) };
            IwMassSpecRunHeaderInfo run = io.CreateMassSpecRunHeaderInfo();
            run.Comment1 = "run";
            run.Comment2 = "two";
            run.ExpectedRunTime = 5;
            run.MassResolution = 0.5;
            run.Precision = 3;
            IwScanEventBuilder ev = io.CreateScanEventBuilder();
            ev.MassAnalyzer = MassAnalyzerType.MassAnalyzerFTMS;
            ev.Polarity = PolarityType.Positive;
            ev.ScanData = ScanDataType.Profile;
            ev.ScanMode = ScanModeType.Full;
            ev.MSOrder = MSOrderType.Ms;
            ev.AddMassRange(io.CreateRange(100, 900));
            IwScanEventsBuilder events = io.CreateScanEventsBuilder();
            events.AddSegment(new[] { ev });
            IwScanStatistics stats = io.CreateScanStatistics();
            stats.ScanNumber = 7;
            stats.StartTime = 1.5;
            stats.TIC = 300;
            stats.BasePeakMass = 200.5;
            stats.BasePeakIntensity = 100;
            stats.LowMass = 100;
            stats.HighMass = 900;
            stats.PacketCount = 2;
            stats.PacketType = (int)SpectrumPacketType.FtProfile;
            stats.ScanEventNumber = 1;
            stats.SegmentNumber = 1;
            stats.CycleNumber = 3;
            stats.ScanType = "full";
            // 12 bytes: 1.25 as a double, then "neg" and a zero byte, kept for the second tune
            // record written from native memory.
            byte[] tune = Bytes(BitConverter.GetBytes(1.25), new byte[] { (byte)'n', (byte)'e', (byte)'g', 0 });
            // 16 bytes hold two doubles. The one buffer serves three writes in turn, so each
            // Marshal.Copy comes only after the write that read the previous contents.
            IntPtr native = Marshal.AllocHGlobal(16);
            bool ok;
            try
            {
                // 150.0 and 75.0 form the centroid packet that the IntPtr overload reads with
                // length 16.
                Marshal.Copy(Bytes(BitConverter.GetBytes(150.0), BitConverter.GetBytes(75.0)), 0, native, 16);
                ok = ms.PrepareForRun(instrument, headers, run, events) && ms.WriteInstScanIndex(stats, ev) &&
                     ms.WriteInstData(Bytes(BitConverter.GetBytes(200.5), BitConverter.GetBytes(100.0), BitConverter.GetBytes(300.25), BitConverter.GetBytes(200.0)), SpectrumPacketType.FtProfile) &&
                     ms.WriteInstData(native, 16, SpectrumPacketType.FtCentroid) &&
                     ms.WriteTuneData(Bytes(BitConverter.GetBytes(3.5), new byte[] { (byte)'p', (byte)'o', (byte)'s', 0 }));
                // Overwrites the first 12 bytes only; the last 4 keep old content, but only
                // tune.Length bytes are passed on.
                Marshal.Copy(tune, 0, native, tune.Length);
                // BitConverter.GetBytes(1234) gives the 4 bytes of an int for the LONG Fill item.
                ok = ok && ms.WriteTuneData(native, tune.Length) && ms.WriteTrailerExtraData(BitConverter.GetBytes(1234)) &&
                     ms.WriteStatusLog(1.5f, new byte[] { 1 });
                // One zero byte, printed as Pump=Off.
                Marshal.Copy(new byte[] { 0 }, 0, native, 1);
                ok = ok && ms.WriteStatusLog(1.75f, native, 1) && ms.WriteErrorLog(2f, "pump pressure low");
            }
            finally
            {
                // Freed even when a write throws.
                Marshal.FreeHGlobal(native);
            }
            ms.Dispose();
            raw.Dispose();
            // A failed write returns a marker string instead of the file text, so the Contains
            // assertions fail and show that text.
            return new[] { ok ? File.ReadAllText(file).Replace("\r", "") : "a write failed" };
        }

        /// <summary>
        /// Concatenates the parts in order; for example two GetBytes doubles give 16 bytes, the
        /// first value first.
        /// </summary>
        private static byte[] Bytes(params byte[][] parts)
        {
            var all = new List<byte>();
            foreach (byte[] part in parts)
                all.AddRange(part);
            return all.ToArray();
        }

        [Fact]
        public void WritesAnalogData()
        {
            string app;
            string text = Result(RunCommonCore(() => WriteAnalogData()), out app)[0];
            // Unset instrument fields are expected as empty values, with ChannelLabels joined by
            // '|'. The extra true given to CreateHeaderItem for Temp is expected as the trailing
            // :sci.
            Assert.Contains("[Analog 1]\nInstrumentInfo: Name=UV; Model=; SerialNumber=; SoftwareVersion=; HardwareVersion=; " +
                "ChannelLabels=A|B; Units=MilliVolts; Flags=; AxisLabelX=min; AxisLabelY=mV; IsValid=True\n" +
                "ExpectedRunTime: 12.5\nStatusLogHeader: Lamp:ONOFF:0|Temp:FLOAT:1:sci\nComments: Comment1=first; Comment2=second\n" +
                "InstData: StartTime=0.5; TIC=4.5; NumberOfChannels=2; Values=1.5 3\n", text);
        }

        private static string[] WriteAnalogData()
        {
            WrapperBase io = WrapperBase.Singleton;
            string file = Root("job5.raw");
            IwIRawFileWriter raw = io.CreateRawFileWriter(file, false);
            IwIAnalogDeviceWriter analog = io.CreateMsAnalogWriter(file);
            IwInstrumentData instrument = io.CreateInstrumentData();
            instrument.Name = "UV";
            instrument.ChannelLabels = new[] { "A", "B" };
            instrument.Units = DataUnits.MilliVolts;
            instrument.AxisLabelX = "min";
            instrument.AxisLabelY = "mV";
            instrument.IsValid = true;
            IwAnalogScanIndex index = io.CreateAnalogScanIndex();
            index.NumberOfChannels = 2;
            index.StartTime = 0.5;
            // TIC 4.5 is set to equal 1.5 + 3.0, the sum of the two channel values written.
            index.TIC = 4.5;
            bool ok = analog.WriteInstrumentInfo(instrument) && analog.WriteInstExpectedRunTime(12.5) &&
                analog.WriteStatusLogHeader(new[] { io.CreateHeaderItem("Lamp", GenericDataTypes.ONOFF), io.CreateHeaderItem("Temp", GenericDataTypes.FLOAT, 1, true) }) &&
                analog.WriteInstComments("first", "second") && analog.WriteInstData(new[] { 1.5, 3.0 }, index);
            analog.Dispose();
            raw.Dispose();
            return new[] { ok ? File.ReadAllText(file).Replace("\r", "") : "a write failed" };
        }

        [Fact]
        public void BuildsAScanEventAndItsFilterString()
        {
            string app;
            string[] r = Result(RunCommonCore(() => BuildScanEvent()), out app);
            // Traced through FilterText.Compose with precisions 4 and 2: ITMS, then - and c, ESI,
            // then the switches in SwitchNames order (Corona, Lock, Ultra, with ! for Off), SIM,
            // ms3, 445.12 as 445.1200@cid with 35 as 35.00, the etd reaction with no energy
            // because CollisionEnergyValid is not set, and both ranges.
            Assert.Equal("ITMS - c ESI corona !lock ultra SIM ms3 445.1200@cid35.00 300.5000@etd [120.0000-450.0000, 500.0000-600.0000]", r[0]);
            // GetMassCalibrator(1) returns the 2.5 added after 1.5, so calibrator indices start at
            // 0.
            Assert.Equal(new[] { "2", "2.5", "True" }, new[] { r[1], r[2], r[3] });
        }

        private static string[] BuildScanEvent()
        {
            WrapperBase io = WrapperBase.Singleton;
            IwScanEventBuilder ev = io.CreateScanEventBuilder();
            ev.MassAnalyzer = MassAnalyzerType.MassAnalyzerITMS;
            ev.Polarity = PolarityType.Negative;
            ev.ScanData = ScanDataType.Centroid;
            ev.IonizationMode = IonizationModeType.ElectrosprayIonization;
            ev.Corona = TriState.On;
            ev.Lock = TriState.Off;
            ev.Ultra = TriState.On;
            ev.ScanMode = ScanModeType.Sim;
            ev.MSOrder = MSOrderType.Ms3;
            IwMsReaction cid = io.CreateMsReaction();
            cid.PrecursorMass = 445.12;
            cid.ActivationType = ActivationType.CollisionInducedDissociation;
            cid.CollisionEnergy = 35;
            cid.CollisionEnergyValid = true;
            IwMsReaction etd = io.CreateMsReaction();
            etd.PrecursorMass = 300.5;
            etd.ActivationType = ActivationType.ElectronTransferDissociation;
            ev.AddMsStage(io.CreateMsStage(new List<IwMsReaction> { cid }));
            ev.AddMsStages(new[] { io.CreateMsStage(new List<IwMsReaction> { etd }) });
            ev.AddMassRanges(new[] { io.CreateRange(120, 450), io.CreateRange(500, 600) });
            ev.AddMassCalibrator(1.5);
            ev.AddMassCalibrators(new[] { 2.5 });
            // These values and the source fragmentation range are added, yet the expected filter
            // string contains nothing from them.
            ev.AddCompensationVoltageValue(-20);
            ev.AddSourceFragmentationValue(10);
            ev.AddSourceFragmentationMassRange(io.CreateRange(50, 60));
            // GetFilterString takes the builder by ref; the builder is read again afterwards for
            // the range count, the calibrator and IsValid.
            return new[] { io.GetFilterString(ref ev), ev.MassRangeCount.ToString(), ev.GetMassCalibrator(1).ToString(), ev.IsValid.ToString() };
        }

        [Fact]
        public void ReadsASequenceFile()
        {
            string app;
            // The "seq" pair goes to box.Set, and ReadSequence reads it back with Sandbox.Get
            // before writing job7.seq.
            string[] r = Result(RunCommonCore(() => ReadSequence(), "seq",
                "UserLabel=Study|Client\n[Sample]\nSampleType=QC\nSampleName=Mix\nSampleId=Q1\nPath=C:\\d\nRawFileName=q.raw\n" +
                "InstrumentMethodFile=q.meth\nBarcode=B9\nComment=check\nRowNumber=2\nUserText=u1|u2|u3|u4|u5\n[Sample]\nSampleName=Second\n"), out app);
            // The second row sets only SampleName, so SampleType comes back as Unknown, RowNumber
            // as 0, and every other field and user text as empty.
            Assert.Equal(new[] { "Study|Client", "QC|Mix|Q1|C:\\d|q.raw|q.meth|B9|check|2|u1|u5", "Unknown|Second|||||||0||" }, r);
        }

        private static string[] ReadSequence()
        {
            WrapperBase io = WrapperBase.Singleton;
            File.WriteAllText(Root("job7.seq"), Sandbox.Get<string>("seq"));
            var result = new List<string>();
            using (IwSequenceFile sequence = io.OpenSequenceFile(Root("job7.seq")))
            {
                result.Add(string.Join("|", sequence.GetUserLabels()));
                // Exactly two rows are read; GetUserText(0) and GetUserText(4) are the first and
                // last of the five texts.
                for (int i = 0; i < 2; i++)
                {
                    IwSampleInformation row = sequence.GetRow(i);
                    result.Add(string.Join("|", new[]
                    {
                        row.SampleType.ToString(), row.SampleName, row.SampleId, row.Path, row.RawFileName, row.InstrumentMethodFile,
                        row.Barcode, row.Comment, row.RowNumber.ToString(), row.GetUserText(0), row.GetUserText(4)
                    }));
                }
            }
            return result.ToArray();
        }

        [Fact]
        public void GetFilterStringRestoresTheBuildersSettings()
        {
            string app;
            string[] r = Result(RunCommonCore(() => FilterStringKeepsSettings()), out app);
            // The expected filter holds neither !dependent nor !sourcefragmentation, although both
            // are set Off; afterwards the builder must still report both as Off and ScanTypeIndex
            // as 7.
            Assert.Equal(new[] { "TQMS + EI Full ms", "Off", "Off", "7" }, r);
        }

        private static string[] FilterStringKeepsSettings()
        {
            WrapperBase io = WrapperBase.Singleton;
            IwScanEventBuilder ev = io.CreateScanEventBuilder();
            ev.MassAnalyzer = MassAnalyzerType.MassAnalyzerTQMS;
            ev.Polarity = PolarityType.Positive;
            ev.ScanMode = ScanModeType.Full;
            ev.MSOrder = MSOrderType.Ms;
            ev.SourceFragmentation = TriState.Off;
            ev.Dependent = TriState.Off;
            // ScanTypeIndex does not appear in the filter string; it is set only to check that it
            // still holds 7 after GetFilterString.
            ev.ScanTypeIndex = 7;
            string filter = io.GetFilterString(ref ev);
            return new[] { filter, ev.SourceFragmentation.ToString(), ev.Dependent.ToString(), ev.ScanTypeIndex.ToString() };
        }

        [Fact]
        public void SeqRowReturnsTheLastRowGiven()
        {
            string app;
            string[] r = Result(RunCommonCore(() => LastSeqRow()), out app);
            // SeqRow starts with a null or empty SampleName and then returns the very object last
            // passed, not a copy; the file already holds that row before the writer is disposed.
            Assert.Equal(new[] { "", "True", "second" }, r);
        }

        private static string[] LastSeqRow()
        {
            WrapperBase io = WrapperBase.Singleton;
            using (IwIRawFileWriter raw = io.CreateRawFileWriter(Root("seqrow.raw"), false))
            {
                string before = raw.SeqRow.SampleName ?? "";
                IwSampleInformation first = io.CreateSampleInformation(), second = io.CreateSampleInformation();
                first.SampleName = "first";
                second.SampleName = "second";
                raw.UpdateSequenceRow(first);
                raw.UpdateSequenceRow(second);
                // The file is read while the writer is still open, inside the using block.
                return new[] { before, ReferenceEquals(second, raw.SeqRow).ToString(), File.ReadAllText(raw.RawFileName).Contains("SampleName=second") ? raw.SeqRow.SampleName : "not in file" };
            }
        }

        [Fact]
        public void PermitRenamingKeepsAnExistingFileAndReportsTheNewName()
        {
            string app;
            string[] r = Result(RunCommonCore(() => Renaming()), out app);
            Assert.Equal("old", r[0]);
            Assert.NotEqual(r[2], r[1]);
            Assert.Contains("RawFileName=" + r[1], r[3]);
            Assert.StartsWith("# Raw file", r[4]); // without permitRenaming the file is replaced
        }

        private static string[] Renaming()
        {
            WrapperBase io = WrapperBase.Singleton;
            string file = Root("existing.raw");
            // The content "old" lets the test tell whether the first writer left existing.raw in
            // place.
            File.WriteAllText(file, "old");
            string renamed, renamedText;
            using (IwIRawFileWriter raw = io.CreateRawFileWriter(file, true))
            {
                raw.SaveRawFile(false);
                // Read after saving, to get the name the writer chose instead of existing.raw.
                renamed = raw.RawFileName;
                renamedText = File.ReadAllText(renamed);
            }
            string kept = File.ReadAllText(file);
            // This second writer has no permitRenaming and writes over existing.raw; the last
            // returned value checks that.
            using (IwIRawFileWriter raw = io.CreateRawFileWriter(file, false))
            {
                raw.SaveRawFile(false);
            }
            return new[] { kept, renamed, file, renamedText, File.ReadAllText(file) };
        }

        [Fact]
        public void AnUnreadableSequenceFileGivesIOException()
        {
            string app;
            string[] r = Result(RunCommonCore(() => OpenUnreadable()), out app);
            // Type names are compared exactly, so FileNotFoundException or InvalidDataException,
            // both subclasses of IOException, would not match.
            Assert.Equal(new[] { "IOException", "IOException" }, r);
        }

        private static string[] OpenUnreadable()
        {
            WrapperBase io = WrapperBase.Singleton;
            // A line without '=' after [Sample] falls outside the sequence format.
            File.WriteAllText(Root("bad.seq"), "[Sample]\nthis is no sequence line\n");
            var result = new List<string>();
            foreach (string name in new[] { Root("missing.seq"), Root("bad.seq") })
            {
                try
                {
                    // Disposed at once, since the test only checks whether opening throws.
                    io.OpenSequenceFile(name).Dispose();
                    result.Add("opened");
                }
                catch (Exception e)
                {
                    result.Add(e.GetType().Name);
                }
            }
            return result.ToArray();
        }
    }
}
