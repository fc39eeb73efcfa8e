/*
 * Implements the WrapperBase factory for the Foundation I/O backend by mapping each abstract
 * Create method onto an Io class. Plain record types are returned new. The writer and sequence
 * factories first open or attach, and on failure they dispose the half-built object before
 * throwing. WrapperBase.LoadSingleton constructs this class only after ProbingLoader.Load has
 * succeeded for the Foundation system.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoWrapper : WrapperBase
    {
        public override IwAnalogScanIndex CreateAnalogScanIndex()
        {
            return new IoAnalogScanIndex();
        }

        public override IwIMassSpecDeviceWriter CreateMassSpecWriter(String filename)
        {
            return new IoVirtualMs(filename, -1, true);
        }

        public override IwIAnalogDeviceWriter CreateMsAnalogWriter(String filename)
        {
            IoVIRawfile ioVIRawfile = new IoVIRawfile();
            // If the attach fails, the object is disposed before the exception is thrown, so the
            // caller never receives a half-attached writer.
            if (!ioVIRawfile.AttachToRawFile(filename, IoInstrumentType.MassSpecAnalog))
            {
                ioVIRawfile.Dispose();
                throw new InvalidOperationException("Cannot attach to rawfile " + filename);
            }

            return ioVIRawfile;
        }

        public override IwFileHeader CreateFileHeader()
        {
            return new IoFileHeader();
        }

        public override IwHeaderItem CreateHeaderItem(String label, GenericDataTypes dataType, int stringLengthOrPrecision = 0, bool isScientificNotation = false)
        {
            return new IoHeaderItem
            {
                Label = label,
                DataType = dataType,
                StringLengthOrPrecision = stringLengthOrPrecision,
                IsScientificNotation = isScientificNotation
            };
        }

        public override IwInstrumentData CreateInstrumentData()
        {
            return new IoInstId();
        }

        public override IwIRawFileWriter CreateRawFileWriter(String filename, bool permitRenaming = true)
        {
            IoRawFile ioRawFile = new IoRawFile();
            if (ioRawFile.Open(filename, IoRawFile.OpenFlag.Create))
            {
                return ioRawFile;
            }

            // This is read right after the failed Open and before Dispose, so the code reported
            // comes from the open attempt and not from Dispose.
            int win32ErrorCode = Marshal.GetLastWin32Error();

            string extraInfo = "";
            // Win32 error 5 is access denied, and only that code gets the permissions hint added
            // to the message.
            if (win32ErrorCode == 5)
            {
                extraInfo = "\n\nThis error typically indicates missing write permissions for the executing user account of the service.\n" +
                            "Preferably select a proper local path like \"C:\\Xcalibur\\data\" or adjust permissions.";
            }

            ioRawFile.Dispose();
            throw new Win32Exception(win32ErrorCode, "Cannot open RAW file " + filename + extraInfo);
        }

        public override IwMassSpecGenericHeaders CreateMassSpecGenericHeaders()
        {
            return new IoMassSpecGenericHeaders();
        }

        public override IwMassSpecRunHeaderInfo CreateMassSpecRunHeaderInfo()
        {
            return new IoMassSpecRunHeaderInfo();
        }


        public override IwMsReaction CreateMsReaction()
        {
            return new IoMsReaction();
        }

        public override IwMsStage CreateMsStage(List<IwMsReaction> reactions)
        {
            // Cast throws InvalidCastException while the list is copied if any reaction was not
            // made by this backend, and a null list throws ArgumentNullException.
            return new IoMsStage(reactions.Cast<IoMsReaction>().ToList());
        }

        public override IwRange CreateRange(double low, double high)
        {
            return new IoRange(low, high);
        }

        public override IwSampleInformation CreateSampleInformation()
        {
            // Sample information is served by the sequence row type, and scan statistics (below)
            // by the scan index type.
            return new IoSequenceRow();
        }

        public override IwScanEventBuilder CreateScanEventBuilder()
        {
            return new IoScanEvent();
        }

        public override IwScanEventsBuilder CreateScanEventsBuilder()
        {
            return new IoMsScanEvents();
        }

        public override IwScanStatistics CreateScanStatistics()
        {
            return new IoScanIndex();
        }

        public override IwSequenceFile OpenSequenceFile(String filename)
        {
            IoSequence ioSequence = new IoSequence();
            // The sequence is opened read-only. If that fails, errors from Dispose are swallowed
            // so the caller sees the IOException that names the file.
            if (!ioSequence.Open(filename, IoSequence.OpenFlag.ReadOnly))
            {
                try
                {
                    ioSequence.Dispose();
                }
                catch
                {
                }

                throw new IOException("Cannot open file " + filename);
            }

            return ioSequence;
        }

        public override string GetFilterString(ref IwScanEventBuilder scanEvent)
        {
            IoScanFilter scanFilter = new IoScanFilter();
            // ScanEventToFilter's cast fails when the scan event didn't come from this backend.
            if (!scanFilter.ScanEventToFilter(scanEvent))
            {
                throw new Exception("Cannot convert a scan event to a filter string.");
            }

            // The ref parameter is only read here, and ToString yields the filter text built from
            // the scan event.
            return scanFilter.ToString();
        }

        public override String GetSystemDescription()
        {
            // Yields the assembly location followed directly by its version in parentheses, with
            // no space between them.
            return AssemblyHelper.IoAssembly.Location + "(" + AssemblyHelper.IoAssembly.GetName().Version + ")";
        }
    }
}
