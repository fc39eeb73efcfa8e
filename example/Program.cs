/*
 * Command-line example that writes a small raw file through whatever WrapperBase.Singleton returns
 * and then, if a second argument is given, prints the rows of a sequence file. Main checks the
 * arguments and the backend before any file work, so both failures exit before anything is
 * written. WriteRawFile follows a fixed order while the raw writer stays open: the file header,
 * sequence row and instrument method go to the raw writer, then a mass spec device writer runs,
 * then an analog device writer, and the save comes last. Event builds the two scan events that the
 * mass spec writer gets both in its run setup and in each scan index.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Brimerel.Prometheus.IoWrapper.Example
{
    /// <summary>
    /// IoWrapperExample OUT.raw [SEQUENCE]: writes a small raw file through the backend that
    /// WrapperBase.Singleton finds, and lists the rows of a sequence file.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exit code 2 means a usage error and 1 means a missing backend or an unreadable
            // sequence; 0 is success.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: IoWrapperExample OUT.raw [SEQUENCE]");
                return 2;
            }
            // Singleton can give null, and that is checked here before any writer is created.
            WrapperBase io = WrapperBase.Singleton;
            if (io == null)
            {
                Console.Error.WriteLine("no backend found");
                return 1;
            }
            Console.WriteLine("Backend: " + io.GetSystemDescription());
            WriteRawFile(io, args[0]);
            if (args.Length > 1)
            {
                // Only the listing is wrapped, so only an IOException from it becomes exit code 1;
                // exceptions from WriteRawFile propagate out of Main.
                try
                {
                    ListSequence(io, args[1]);
                }
                catch (IOException e)
                {
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
            }
            return 0;
        }

        private static void WriteRawFile(WrapperBase io, string fileName)
        {
            // The raw writer stays open around both device writers, which are opened on its
            // RawFileName, and SaveRawFile runs before it is disposed.
            using (IwIRawFileWriter raw = io.CreateRawFileWriter(fileName, false))
            {
                IwFileHeader header = io.CreateFileHeader();
                header.WhoCreatedId = "example";
                header.WhoCreatedLogon = Environment.UserName;
                header.FileDescription = "IoWrapper example run";
                raw.UpdateFileHeader(header);
                IwSampleInformation sample = io.CreateSampleInformation();
                sample.SampleName = "Example sample";
                sample.SampleId = "EX-1";
                sample.SampleType = SampleType.QC;
                sample.RowNumber = 1;
                raw.UpdateSequenceRow(sample);
                // The method text file sits next to the raw file: for out.raw this gives
                // out.meth.txt.
                string method = Path.ChangeExtension(raw.RawFileName, ".meth.txt");
                File.WriteAllText(method, "Spray voltage 3.5 kV\nResolution 70000\n");
                raw.StoreInstrumentMethod(method, new[] { "MS" }, new[] { "mass spectrometer method" });

                // Both events are built before the mass spec writer because the same objects go
                // into the run's segment and then into each scan index.
                IwScanEventBuilder fullScan = Event(io, MSOrderType.Ms, 0);
                IwScanEventBuilder ms2 = Event(io, MSOrderType.Ms2, 524.2649);
                using (IwIMassSpecDeviceWriter ms = io.CreateMassSpecWriter(raw.RawFileName))
                {
                    IwInstrumentData instrument = io.CreateInstrumentData();
                    instrument.Name = "Example MS";
                    instrument.Model = "Model 1";
                    instrument.SerialNumber = "SN-42";
                    instrument.IsValid = true;
                    IwMassSpecGenericHeaders headers = io.CreateMassSpecGenericHeaders();
                    // Each header declares one item, and the writes below supply one value of that
                    // type: an 8-byte double for tune, a 4-byte float per trailer entry and one
                    // byte per status log entry.
                    headers.TuneHeader = new[] { io.CreateHeaderItem("Spray Voltage (kV)", GenericDataTypes.DOUBLE, 2) };
                    headers.TrailerExtraHeader = new[] { io.CreateHeaderItem("Injection Time (ms)", GenericDataTypes.FLOAT, 1) };
                    headers.StatusLogHeader = new[] { io.CreateHeaderItem("Vacuum OK", GenericDataTypes.YESNO) };
                    IwMassSpecRunHeaderInfo run = io.CreateMassSpecRunHeaderInfo();
                    run.Comment1 = "example run";
                    run.ExpectedRunTime = 1.0;
                    run.MassResolution = 0.5;
                    run.Precision = 4;
                    IwScanEventsBuilder events = io.CreateScanEventsBuilder();
                    events.AddSegment(new[] { fullScan, ms2 });
                    // PrepareForRun gets the single segment holding both events before any tune,
                    // scan or log data is written.
                    ms.PrepareForRun(instrument, headers, run, events);
                    ms.WriteTuneData(BitConverter.GetBytes(3.5));
                    for (int scan = 1; scan <= 3; scan++)
                    {
                        // Scan 2 uses the MS2 event, and scans 1 and 3 use the full scan.
                        IwScanEventBuilder ev = scan == 2 ? ms2 : fullScan;
                        // There are four doubles per scan; for scan 1 they are 201.1, 1000,
                        // 524.2649 and 5001.
                        double[] peaks = { 200.1 + scan, 1000 * scan, 524.2649, 5000 + scan };
                        IwScanStatistics stats = io.CreateScanStatistics();
                        stats.ScanNumber = scan;
                        stats.StartTime = 0.1 * scan;
                        stats.PacketType = (int)SpectrumPacketType.FtCentroid;
                        stats.LowMass = 100;
                        stats.HighMass = 1000;
                        // For scan 1 this is 1000 + 5001 = 6001, with base peak mass 524.2649 and
                        // base peak intensity 5001.
                        stats.TIC = peaks[1] + peaks[3];
                        stats.BasePeakMass = peaks[2];
                        stats.BasePeakIntensity = peaks[3];
                        ms.WriteInstScanIndex(stats, ev);
                        // The packet is the four doubles at 8 bytes each in the machine's byte
                        // order, which makes 32 bytes per scan.
                        var data = new List<byte>();
                        foreach (double value in peaks)
                            data.AddRange(BitConverter.GetBytes(value));
                        ms.WriteInstData(data.ToArray(), SpectrumPacketType.FtCentroid);
                        ms.WriteTrailerExtraData(BitConverter.GetBytes(12.5f * scan));
                        // The status log entry is stamped with the scan's start time, for example
                        // 0.2 for scan 2.
                        ms.WriteStatusLog((float)stats.StartTime, new byte[] { 1 });
                    }
                    ms.WriteErrorLog(0.25f, "example error entry");
                }
                // The filter strings are requested after the mass spec writer is disposed, from
                // the same builder objects the scans used.
                Console.WriteLine("Filter (MS):  " + io.GetFilterString(ref fullScan));
                Console.WriteLine("Filter (MS2): " + io.GetFilterString(ref ms2));

                using (IwIAnalogDeviceWriter analog = io.CreateMsAnalogWriter(raw.RawFileName))
                {
                    IwInstrumentData instrument = io.CreateInstrumentData();
                    instrument.Name = "Example UV";
                    instrument.ChannelLabels = new[] { "UV 254", "UV 280" };
                    instrument.Units = DataUnits.MilliAbsorbanceUnits;
                    analog.WriteInstrumentInfo(instrument);
                    analog.WriteInstExpectedRunTime(1.0);
                    // Both calls share one try, so if the status log header throws, the comments
                    // are skipped too; the run goes on either way.
                    try
                    {
                        analog.WriteStatusLogHeader(new[] { io.CreateHeaderItem("Lamp On", GenericDataTypes.ONOFF) });
                        analog.WriteInstComments("analog channels", "example");
                    }
                    catch (NotSupportedException e)
                    {
                        // The Foundation backend takes no status log header or comments here.
                        Console.WriteLine("Analog: " + e.Message);
                    }
                    // Each index declares the two channels labelled above, and its TIC equals the
                    // sum of the two values: i = 2 gives 2.0 + 4.0 = 6.0 at time 0.2.
                    for (int i = 0; i < 3; i++)
                    {
                        IwAnalogScanIndex index = io.CreateAnalogScanIndex();
                        index.NumberOfChannels = 2;
                        index.StartTime = 0.1 * i;
                        index.TIC = 3.0 * i;
                        analog.WriteInstData(new[] { 1.0 * i, 2.0 * i }, index);
                    }
                }
                // The file is saved with partialSave false, once all device data has been written.
                raw.SaveRawFile(false);
                Console.WriteLine("Wrote " + raw.RawFileName);
            }
        }

        /// <summary>
        /// A precursor above zero gives a data-dependent MS2 event with one stage holding one HCD
        /// reaction at collision energy 30 and a mass range of 50 to 600; zero gives a plain full
        /// scan over 100 to 1000 with no stage.
        /// </summary>
        private static IwScanEventBuilder Event(WrapperBase io, MSOrderType order, double precursor)
        {
            IwScanEventBuilder ev = io.CreateScanEventBuilder();
            ev.MassAnalyzer = MassAnalyzerType.MassAnalyzerFTMS;
            ev.Polarity = PolarityType.Positive;
            ev.ScanData = ScanDataType.Centroid;
            ev.IonizationMode = IonizationModeType.ElectrosprayIonization;
            ev.ScanMode = ScanModeType.Full;
            ev.MSOrder = order;
            if (precursor > 0)
            {
                IwMsReaction reaction = io.CreateMsReaction();
                reaction.PrecursorMass = precursor;
                reaction.ActivationType = ActivationType.HigherEnergyCollisionalDissociation;
                reaction.CollisionEnergy = 30;
                reaction.CollisionEnergyValid = true;
                ev.AddMsStage(io.CreateMsStage(new List<IwMsReaction> { reaction }));
                ev.Dependent = TriState.On;
            }
            ev.AddMassRange(io.CreateRange(precursor > 0 ? 50 : 100, precursor > 0 ? 600 : 1000));
            return ev;
        }

        private static void ListSequence(WrapperBase io, string fileName)
        {
            // Exceptions from opening the file or reading its labels are not caught here; Main
            // turns an IOException into exit code 1.
            using (IwSequenceFile sequence = io.OpenSequenceFile(fileName))
            {
                string[] labels = sequence.GetUserLabels();
                Console.WriteLine("User labels: " + (labels == null ? "(none)" : string.Join(", ", labels)));
                // No row count is requested: rows are read from 0 until GetRow throws or gives
                // null, and any exception here only ends the listing.
                for (int i = 0; ; i++)
                {
                    IwSampleInformation row;
                    try
                    {
                        row = sequence.GetRow(i);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    if (row == null)
                        break;
                    var texts = new List<string>();
                    // User texts 0 to 4 are read, five per row, and joined with a bar.
                    for (int t = 0; t < 5; t++)
                        texts.Add(row.GetUserText(t));
                    Console.WriteLine("Row {0}: {1} {2} {3} ({4}) method {5}, raw file {6}, user texts {7}", row.RowNumber,
                        row.SampleType, row.SampleName, row.SampleId, row.Comment, row.InstrumentMethodFile, row.RawFileName,
                        string.Join("|", texts.ToArray()));
                }
            }
        }
    }
}
