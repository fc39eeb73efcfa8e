using System.Collections.Generic;
using System.Linq;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// This class returns a specialized API interface to the Common Core API
    /// </summary>
    internal class CcWrapper : WrapperBase
    {
        /// <summary>
        /// Internal constructor. It ensures the common temp folder exists
        /// </summary>
        internal CcWrapper()
        {
            // Failure to create the shared temp folder is ignored, so the wrapper is still built
            // without it.
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                    "Brimerel Scientific"), "temp"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Create a new analog scan index object
        /// </summary>
        /// <returns>The new analog scan index object</returns>
        public override IwAnalogScanIndex CreateAnalogScanIndex()
        {
            return new CcAnalogScanIndex();
        }

        /// <summary>
        /// Create a new mass spec device writer object
        /// </summary>
        /// <returns>The new mass spec device writer object</returns>
        public override IwIMassSpecDeviceWriter CreateMassSpecWriter(string filename)
        {
            return CcDeviceWriterFactory.CreateMassSpecWriter(filename);
        }

        /// <summary>
        /// Create a new MS analog device writer object
        /// </summary>
        /// <returns>The new MS analog device writer object</returns>
        public override IwIAnalogDeviceWriter CreateMsAnalogWriter(string filename)
        {
            return CcDeviceWriterFactory.CreateMsAnalogWriter(filename);
        }

        /// <summary>
        /// Create a new file header object
        /// </summary>
        /// <returns>The new file header object</returns>
        public override IwFileHeader CreateFileHeader()
        {
            return new CcFileHeader();
        }

        /// <summary>
        /// Create a new header item object
        /// </summary>
        /// <inheritdoc />
        public override IwHeaderItem CreateHeaderItem(string label, GenericDataTypes dataType, int stringLengthOrPrecision=0, bool isScientificNotation=false)
        {
            return new CcHeaderItem(label, dataType, stringLengthOrPrecision, isScientificNotation);
        }

        /// <summary>
        /// Creates a new instrument data object.
        /// </summary>
        public override IwInstrumentData CreateInstrumentData()
        {
            return new CcInstrumentData();
        }

        /// <summary>
        /// Create a new raw file writer object
        /// </summary>
        /// <param name="filename">The path and file name of the new raw file (with FNEXT)</param>
        /// <param name="permitRenaming">true if the operating system should append numbers to existing filenames
        /// to ensure that the new file has a unique filename which does not yet
        /// exist on disk. false if any existing file with the same name should
        /// be overwritten. Default is to permit renaming.</param>
        /// <returns>the new raw file object, or null if somthing went wrong</returns>
        public override IwIRawFileWriter CreateRawFileWriter(string filename, bool permitRenaming = true)
        {
            return CcRawFileWriterFactory.GetRawFileWriter(filename, permitRenaming);
        }

        /// <summary>
        /// Create a new mass spec generic headers object
        /// </summary>
        /// <returns>The new mass spec generic headers object</returns>
        public override IwMassSpecGenericHeaders CreateMassSpecGenericHeaders()
        {
            return new CcMassSpecGenericHeaders();
        }

        /// <summary>
        /// Create a new mass spec run header object
        /// </summary>
        /// <returns>The new mass spec run header object</returns>
        public override IwMassSpecRunHeaderInfo CreateMassSpecRunHeaderInfo()
        {
            return new CcMassSpecRunHeaderInfo();
        }

        /// <summary>
        /// Creates a new ms reaction object
        /// </summary>
        /// <returns>The new ms reaction object</returns>
        public override IwMsReaction CreateMsReaction()
        {
            return new CcMsReaction();
        }

        /// <summary>
        /// Creates a new ms stage object
        /// </summary>
        /// <returns>The new ms stage object</returns>
        public override IwMsStage CreateMsStage(List<IwMsReaction> reactions)
        {
            // Every reaction must be a CcMsReaction; any other IwMsReaction implementation makes
            // the cast throw InvalidCastException.
            return new CcMsStage(reactions.Cast<CcMsReaction>().ToList());
        }

        /// <summary>
        /// Creates a new range object
        /// </summary>
        /// <param name="low">the start of the range</param>
        /// <param name="high">the end of the range</param>
        /// <returns>The new range object</returns>
        public override IwRange CreateRange(double low, double high)
        {
            return new CcRange(low, high);
        }

        /// <summary>
        /// Creates a new sample information object
        /// </summary>
        /// <returns>The new sample information object</returns>
        public override IwSampleInformation CreateSampleInformation()
        {
            return new CcSampleInformation();
        }

        /// <summary>
        /// Creates a new scan event builder object
        /// </summary>
        /// <returns>the new scan event builder object</returns>
        public override IwScanEventBuilder CreateScanEventBuilder()
        {
            return new CcScanEventBuilder();
        }

        /// <summary>
        /// Creates a new scan events builder object
        /// </summary>
        /// <returns>the new scan events builder object</returns>
        public override IwScanEventsBuilder CreateScanEventsBuilder()
        {
            return new CcScanEventsBuilder();
        }

        /// <summary>
        /// Creates a new Scan Statistics object
        /// </summary>
        /// <returns>The new Scan Statistics object</returns>
        public override IwScanStatistics CreateScanStatistics()
        {
            return new CcScanStatistics();
        }

        /// <summary>
        /// Open a .sld file (aka SmartSequence, aka Column Bender, aka Variation Loop, aka Sequence File)
        /// </summary>
        /// <param name="filename">The path and file name of the existing sld file</param>
        /// <returns>the opened file object</returns>
        /// <exception cref="System.IO.IOException"> If the file could not be opened.</exception>
        public override IwSequenceFile OpenSequenceFile(string filename)
        {
            return CcSequenceFile.OpenFile(filename);
        }

        /// <summary>
        /// Generate a filter string from this scan event.
        /// 
        /// Form of the filter string is dependent on the manufacturer.
        /// Do not examine.
        /// </summary>
        /// <param name="scanEvent">The scan event to return a filter string for</param>
        /// <returns>the filter string that corresponds to this scan event definition</returns>
        public override string GetFilterString(ref IwScanEventBuilder scanEvent)
        {
            // remember the settings
            TriState sourceFrag = scanEvent.SourceFragmentation;
            // The three settings are saved first so the finally block can restore the caller's
            // builder even if building the event throws.
            TriState dependent   = scanEvent.Dependent;
            long scanTypeIdx = scanEvent.ScanTypeIndex;
            try
            {
                // since the filter expression does not support "Off" for sourceFragmentation and dependent
                // check if they are 'Off'
                scanEvent.SourceFragmentation = scanEvent.SourceFragmentation == TriState.Off ? TriState.Any : scanEvent.SourceFragmentation;
                // The filter syntax has no "Off" value, so Off is widened to Any for these two
                // settings.
                scanEvent.Dependent = scanEvent.Dependent == TriState.Off ? TriState.Any : scanEvent.Dependent;
                // -1 is written on purpose, because the scan type index is added to the filter
                // expression whatever its value.
                scanEvent.ScanTypeIndex = -1;  // changing scanTypeIndex because it's added to filter expression even when it's -1

                // Only a CcScanEventBuilder can be passed; any other IwScanEventBuilder throws
                // InvalidCastException here, after which the settings are still restored.
                return new CcScanEvent((CcScanEventBuilder)scanEvent).ToString();
            }
            finally
            {
                // reset them to their original state so the client code does not have to bother
                scanEvent.SourceFragmentation = sourceFrag;
                scanEvent.Dependent = dependent;
                scanEvent.ScanTypeIndex = scanTypeIdx;
            }
        }

        /// <summary>
        /// path and version of the loaded writer assembly
        /// </summary>
        /// <returns>Location and version of the writer assembly</returns>
        public override string GetSystemDescription()
        {
            // Reports the location and version of the writer assembly actually loaded, to show
            // which native library is in use.
            return AssemblyHelper.NwWriterAssembly.Location + "(" + AssemblyHelper.NwWriterAssembly.GetName().Version + ")";
        }
    }
}
