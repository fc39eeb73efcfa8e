using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    /// <summary>
    /// This is used in demand load phase for explicit checking
    /// </summary>
    public static class LoadCheck
    {
        /// <summary>
        /// Check explicitly, that all wrapped members will be available at run time
        /// </summary>
        public static void Execute()
        {
            // Each call resolves and caches its type's reflection members, so a missing member
            // fails here instead of during later use.
            IoAnalogScanIndex.LoadType();
            IoErrorLogItemData.LoadType();
            IoGenericDataHeader.LoadType();
            IoInstId.LoadType();
            IoMsScanEvents.LoadType();
            IoRange.LoadType();
            IoRawFile.LoadType();
            IoRunHeader.LoadType();
            IoScanEvent.LoadType();
            IoScanFilter.LoadType();
            IoScanIndex.LoadType();
            IoSequence.LoadType();
            IoSequenceRow.LoadType();
            IoUVScanData.LoadType();
            IoVIRawfile.LoadType();
            IoVirtualMs.LoadType();
        }


        /// <summary>
        /// Check explicitly, that all wrapped members will be available at run time
        /// </summary>
        public static void Execute(Assembly assembly)
        {
            // Checks the given assembly; does not change the cached IoAssembly.
            IoAnalogScanIndex.LoadType(assembly);
            IoErrorLogItemData.LoadType(assembly);
            IoGenericDataHeader.LoadType(assembly);
            IoInstId.LoadType(assembly);
            IoMsScanEvents.LoadType(assembly);
            IoRange.LoadType(assembly);
            IoRawFile.LoadType(assembly);
            IoRunHeader.LoadType(assembly);
            IoScanEvent.LoadType(assembly);
            IoScanFilter.LoadType(assembly);
            IoScanIndex.LoadType(assembly);
            IoSequence.LoadType(assembly);
            IoSequenceRow.LoadType(assembly);
            IoUVScanData.LoadType(assembly);
            IoVIRawfile.LoadType(assembly);
            IoVirtualMs.LoadType(assembly);
        }
    }
}
