/*
 * Wraps a scan-events builder object from the data assembly, created and driven only through
 * reflection, so callers can group scan events into segments without compile-time references to
 * that assembly. The static LoadType first loads the mass-spec writer's shared types. It then
 * resolves the builder type, its parameterless constructor and its
 * AddSegment(IEnumerable<IScanEvent>) method into static fields shared by every instance. Each
 * instance builds one underlying object. AddSegment unwraps the given IwScanEventBuilder wrappers
 * into a typed array and forwards it. GetObject hands back the underlying object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    class CcScanEventsBuilder : IwScanEventsBuilder
    {
        /// <summary>
        /// Set only after LoadType returns without throwing, so it doubles as the loaded flag; a
        /// failed load leaves it null and the next constructor call retries.
        /// </summary>
        private static Assembly m_asm;
        private static Type m_scanEventsBuilderType;
        private static ConstructorInfo m_ctor;
        private static MethodInfo m_addSegment;

        static internal void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Must run first: the interface check below reads
            // CcIMassSpecDeviceWriter.Type_IScanEvents, and AddSegment builds arrays of
            // Type_IScanEvent.
            CcIMassSpecDeviceWriter.LoadType(data, writer, reader);

            m_scanEventsBuilderType = data.GetAssemblyType(AssemblyHelper.NwDataName + ".Business.ScanEventsBuilder");
            Type iScanEvent_type = data.GetAssemblyType(AssemblyHelper.NwDataName + ".Interfaces.IScanEvent");

            m_scanEventsBuilderType.GetMethods();
            m_scanEventsBuilderType.GetProperties();

            m_ctor = m_scanEventsBuilderType.GetConstructor(new Type[0]);

            // Closing IEnumerable<> over IScanEvent makes GetMethod match that exact overload; the
            // IScanEvent array built in AddSegment satisfies this parameter type.
            m_addSegment = m_scanEventsBuilderType.GetMethod("AddSegment", new[] { typeof(IEnumerable<>).MakeGenericType(new[] { iScanEvent_type }) });

            if (m_ctor == null || m_addSegment == null)
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of ScanEventsBuilder from " + data.GetName());
            }

            if (!CcIMassSpecDeviceWriter.Type_IScanEvents.IsAssignableFrom(m_scanEventsBuilderType))
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], m_scanEventsBuilderType.FullName + " doesn't implement " + CcIMassSpecDeviceWriter.Type_IScanEvents.FullName);
            }
        }

        static internal void LoadType()
        {
            if (m_asm == null)
            {
                var asm = AssemblyHelper.NwDataAssembly;

                LoadType(asm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
                m_asm = asm;
            }
        }

        private object m_scanEventsBuilder;

        internal CcScanEventsBuilder()
        {
            LoadType();

            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating CcScanEventsBuilder()");
            }

            // A null argument array invokes the parameterless constructor found in LoadType.
            m_scanEventsBuilder = m_ctor.Invoke(null);
        }

        public void AddSegment(IEnumerable<IwScanEventBuilder> scanEvents)
        {
            List<IwScanEventBuilder> lstScanEvents = null;
            // A null sequence leaves arr null, and null is then passed on to the underlying
            // AddSegment.
            if (scanEvents != null)
            {
                // Copying to a list enumerates the input once and fixes the count used to size the
                // array.
                lstScanEvents = new List<IwScanEventBuilder>(scanEvents);
            }

            Array arr = null;
            if (lstScanEvents != null)
            {
                // With three wrappers, this makes an IScanEvent array of length 3. Slot i holds
                // wrapper i's GetObject result. SetValue throws if that result isn't an
                // IScanEvent.
                arr = Array.CreateInstance(CcIMassSpecDeviceWriter.Type_IScanEvent, lstScanEvents.Count);
                for (int i = 0; i < lstScanEvents.Count; i++)
                {
                    arr.SetValue(lstScanEvents[i].GetObject(), i);
                }
            }

            m_addSegment.Invoke(m_scanEventsBuilder, new object[] { arr });

            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("CcIAnalogDeviceWriter.AddSegment(...)");
            }
        }

        public object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("CcScanEventsBuilder content ACCESS");
            }

            return m_scanEventsBuilder;
        }
    }
}
