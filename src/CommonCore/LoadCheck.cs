/*
 * Forces each wrapper to bind its reflected API types and members up front, so that a missing type
 * or member is raised as a ReflectionTypeLoadException at one call rather than on first use.
 * Execute() goes through the lazy loaders, which bind to AssemblyHelper's default data, writer and
 * reader assemblies. Execute(data, writer, reader) rebinds every wrapper to the assemblies passed
 * in.
 */
namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    public static class LoadCheck
    {
        public static void Execute()
        {
            // The calls run in sequence. The first loader to throw stops the rest, so wrappers
            // after it are left unbound.
            CcAnalogScanIndex.LoadType();
            CcDeviceWriterFactory.LoadType();
            CcFileHeader.LoadType();
            CcHeaderItem.LoadType();
            CcIAnalogDeviceWriter.LoadType();
            CcIMassSpecDeviceWriter.LoadType();
            CcInstrumentData.LoadType();
            CcIRawFileWriter.LoadType();
            CcMassSpecGenericHeaders.LoadType();
            CcMassSpecRunHeaderInfo.LoadType();
            CcMsReaction.LoadType();
            CcMsStage.LoadType();
            CcRange.LoadType();
            CcRawFileWriterFactory.LoadType();
            CcSampleInformation.LoadType();
            // This fails only when FromEvent is missing. A missing or mismatched
            // ToAutoFilterString is tolerated, and filter strings then come from
            // ScanEvent.ToString().
            CcScanEvent.LoadType();
            CcScanEventBuilder.LoadType();
            CcScanEventsBuilder.LoadType();
            CcScanStatistics.LoadType();
            CcSequenceFile.LoadType();
        }

        /// <summary>
        /// For the wrappers above, these overloads do not set m_asm. A later parameterless
        /// LoadType() can therefore rebind them to the default assemblies.
        /// </summary>
        public static void Execute(System.Reflection.Assembly data, System.Reflection.Assembly writer, System.Reflection.Assembly reader)
        {
            CcAnalogScanIndex.LoadType(data, writer, reader);
            CcDeviceWriterFactory.LoadType(data, writer, reader);
            CcFileHeader.LoadType(data, writer, reader);
            CcHeaderItem.LoadType(data, writer, reader);
            CcIAnalogDeviceWriter.LoadType(data, writer, reader);
            CcIMassSpecDeviceWriter.LoadType(data, writer, reader);
            CcInstrumentData.LoadType(data, writer, reader);
            CcIRawFileWriter.LoadType(data, writer, reader);
            CcMassSpecGenericHeaders.LoadType(data, writer, reader);
            CcMassSpecRunHeaderInfo.LoadType(data, writer, reader);
            CcMsReaction.LoadType(data, writer, reader);
            CcMsStage.LoadType(data, writer, reader);
            CcRange.LoadType(data, writer, reader);
            CcRawFileWriterFactory.LoadType(data, writer, reader);
            CcSampleInformation.LoadType(data, writer, reader);
            CcScanEvent.LoadType(data, writer, reader);
            CcScanEventBuilder.LoadType(data, writer, reader);
            CcScanEventsBuilder.LoadType(data, writer, reader);
            CcScanStatistics.LoadType(data, writer, reader);
            CcSequenceFile.LoadType(data, writer, reader);
        }
    }
}
