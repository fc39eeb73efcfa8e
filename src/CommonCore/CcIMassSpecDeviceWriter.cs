/*
 * Wraps a mass spectrometer device writer object from a separately loaded assembly and forwards
 * each call to it through cached reflection handles. LoadType resolves the writer and argument
 * interface types once per data assembly, after first loading the raw file writer factory and
 * CcIAnalogDeviceWriter, whose shared types it reuses. Each instance checks and holds one target
 * object. Its methods unwrap Iw arguments with GetObject, invoke the target, log when
 * DebugMsg.Collecting is on, and return the target's bool. The IntPtr overloads copy unmanaged
 * memory into a byte array and delegate to the byte[] overloads.
 */
namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using Brimerel.Prometheus.IoWrapper;

	internal class CcIMassSpecDeviceWriter : IDisposable, IwIMassSpecDeviceWriter
	{
		/// <summary>
		/// Set by the parameterless LoadType after a successful default load; it stops that load
		/// from running again.
		/// </summary>
		static Assembly m_asm       = null;
		/// <summary>
		/// Last data assembly loaded successfully; null while a load is in progress or after one
		/// has failed.
		/// </summary>
		static Assembly m_cache     = null;

		static Type     m_iMassSpecDeviceWriterType = null;
		static MethodInfo m_methodDispose      = null;
		static MethodInfo m_methodPrepareForRun = null;
		static MethodInfo m_methodWriteInstScanIndex = null;
		static MethodInfo m_methodWriteTuneData = null;
		static MethodInfo m_methodWriteTrailerExtraData = null;
		static MethodInfo m_methodWriteStatusLog = null;
		static MethodInfo m_methodWriteStatusLogByObject = null;
		static MethodInfo m_methodWriteErrorLog = null;
		static MethodInfo m_methodWriteInstData = null;

		/// <summary>
		/// Target writer object; Dispose sets it to null, so the forwarding methods are meant for
		/// use only before disposal.
		/// </summary>
		object m_iMassSpecDeviceWriter = null;

		internal static Type  Type_IMassSpecGenericHeaders { get; set; }
		internal static Type  Type_IMassSpecRunHeaderInfo  { get; set; }
		internal static Type  Type_IScanEvents { get; set; }
		internal static Type  Type_IScanStatisticsAccess { get; set; }
		internal static Type  Type_IScanEvent { get; set; }

		internal static void LoadType (Assembly data, Assembly writer, Assembly reader)
		{
			// Same data assembly as the last successful load, so every handle is already in place.
			if (data == m_cache)
				return;
			m_cache = null;

			CcRawFileWriterFactory.LoadType (data, writer, reader);
			// Runs CcDeviceWriterFactory.LoadType unless this data assembly was already loaded,
			// which fills Type_IMassSpecDeviceWriter read below. It also supplies
			// Type_IInstrumentDataAccess for the PrepareForRun lookup, so it must come before
			// both.
			CcIAnalogDeviceWriter.LoadType (data, writer, reader);

			Type_IMassSpecGenericHeaders = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IMassSpecGenericHeaders");
			Type_IMassSpecRunHeaderInfo = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IMassSpecRunHeaderInfo");
			Type_IScanEvents = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IScanEvents");
			Type_IScanStatisticsAccess = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IScanStatisticsAccess");
			Type_IScanEvent = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IScanEvent");
			// The data assembly's own packet type enum, needed only to match the WriteInstData
			// signature.
			Type t_SpectrumPacketType     = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Business.SpectrumPacketType");

			m_iMassSpecDeviceWriterType = CcDeviceWriterFactory.Type_IMassSpecDeviceWriter;
			m_iMassSpecDeviceWriterType.GetMethods ();
			m_iMassSpecDeviceWriterType.GetProperties ();

			m_methodDispose                = typeof(IDisposable).GetMethod ("Dispose");
			// Lookups match the exact parameter types from the data assembly, so PrepareForRun
			// resolves only if the target declares it with these four interface types in this
			// order.
			m_methodPrepareForRun          = m_iMassSpecDeviceWriterType.GetMethod ("PrepareForRun",          new Type[] { CcIAnalogDeviceWriter.Type_IInstrumentDataAccess, Type_IMassSpecGenericHeaders, Type_IMassSpecRunHeaderInfo, Type_IScanEvents});
			m_methodWriteInstScanIndex     = m_iMassSpecDeviceWriterType.GetMethod ("WriteInstScanIndex",     new Type[] { Type_IScanStatisticsAccess, Type_IScanEvent });
			m_methodWriteTuneData          = m_iMassSpecDeviceWriterType.GetMethod ("WriteTuneData",          new Type[] { typeof(byte[]) });
			m_methodWriteTrailerExtraData  = m_iMassSpecDeviceWriterType.GetMethod ("WriteTrailerExtraData",  new Type[] { typeof(byte[]) });
			m_methodWriteStatusLog         = m_iMassSpecDeviceWriterType.GetMethod ("WriteStatusLog",         new Type[] { typeof(float), typeof(byte[]) });
			// WriteStatusLog is overloaded on the target, and the second parameter type picks the
			// byte[] or the object[] version. Both must resolve for the load to succeed.
			m_methodWriteStatusLogByObject = m_iMassSpecDeviceWriterType.GetMethod ("WriteStatusLog",         new Type[] { typeof(float), typeof(object[]) });
			m_methodWriteErrorLog          = m_iMassSpecDeviceWriterType.GetMethod ("WriteErrorLog",          new Type[] { typeof(float), typeof(string) });
			m_methodWriteInstData          = m_iMassSpecDeviceWriterType.GetMethod ("WriteInstData",          new Type[] { typeof(byte[]), t_SpectrumPacketType });
            
			// Any unresolved handle fails the load and leaves m_cache null, so the next call
			// retries from scratch.
			if ((m_methodDispose                == null) ||
			    (m_methodPrepareForRun          == null) ||
			    (m_methodWriteInstScanIndex     == null) ||
			    (m_methodWriteTuneData          == null) ||
			    (m_methodWriteTrailerExtraData  == null) ||
			    (m_methodWriteStatusLog         == null) ||
			    (m_methodWriteStatusLogByObject == null) ||
			    (m_methodWriteErrorLog          == null) ||
			    (m_methodWriteInstData == null)
				) {
				throw new ReflectionTypeLoadException (new Type[] {}, new Exception[] {}, "Error loading all properties of IMassSpecDeviceWriter from "+data.GetName ());
			}
		 
			m_cache = data;
		}

		internal static void LoadType ()
		{
			// m_asm is assigned only after the load returns, so an exception leaves it null and a
			// later constructor retries.
			if (m_asm == null) {
				Assembly asm = AssemblyHelper.NwDataAssembly;
				LoadType (asm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
				m_asm = asm;
			}
		}

		internal CcIMassSpecDeviceWriter (Object o)
		{
			LoadType ();
			if (DebugMsg.Collecting)
				DebugMsg.Msg ("Creating CcIMassSpecDeviceWriter(" + o + ")");

			// Null or foreign objects are rejected here with InvalidCastException.
			if (!m_iMassSpecDeviceWriterType.IsInstanceOfType (o))
				throw new InvalidCastException ("object is not of type " + m_iMassSpecDeviceWriterType.FullName);

			m_iMassSpecDeviceWriter = o;
		}

		~CcIMassSpecDeviceWriter ()
		{
			Dispose (false);
		}

		/// <summary>
		/// The target reference is cleared first, so repeated calls do nothing. Only the explicit
		/// path (true) calls the target's Dispose, and its exceptions are ignored.
		/// </summary>
		protected void Dispose (bool disposeEvenManagedStuff)
		{
			if (DebugMsg.Collecting) 
				DebugMsg.Msg ("CcIMassSpecDeviceWriter.Dispose");
			object o = m_iMassSpecDeviceWriter;
			m_iMassSpecDeviceWriter = null;
			if (disposeEvenManagedStuff && (o != null) && (m_methodDispose!=null)) {
				try { m_methodDispose.Invoke (o, null); } catch { }
			}
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// All four arguments must be non-null, since each one is unwrapped with GetObject. The raw
		/// objects are passed in the order of the resolved signature.
		/// </summary>
		public bool PrepareForRun (IwInstrumentData instrumentId, IwMassSpecGenericHeaders headers, IwMassSpecRunHeaderInfo runHeaderInfo, IwScanEventsBuilder methodScanEvents)
		{
			object o_instrumentId       = instrumentId.GetObject ();
			object o_headers            = headers.GetObject ();
			object o_runHeaderInfo      = runHeaderInfo.GetObject ();
			object o_methodScanEvents      = methodScanEvents.GetObject ();
			bool retval = (bool) m_methodPrepareForRun.Invoke (m_iMassSpecDeviceWriter, new object[] { o_instrumentId, o_headers, o_runHeaderInfo, o_methodScanEvents});
			if (DebugMsg.Collecting) 
				DebugMsg.Msg (string.Format ("CcIMassSpecDeviceWriter.PrepareForRun({0}, {1}, {2}, {3}) -> {4}", new object[] { o_instrumentId, o_headers, o_runHeaderInfo, o_methodScanEvents, retval}));
			return retval;
		}

		public bool WriteInstScanIndex (IwScanStatistics scanIndex, IwScanEventBuilder scanEvent)
		{
			object o_scanIndex = scanIndex.GetObject ();
			object o_scanEvent = scanEvent.GetObject ();

			// The raw statistics and event objects go to the target unchanged, and its boxed bool
			// result is unboxed.
			bool retval = (bool) m_methodWriteInstScanIndex.Invoke (m_iMassSpecDeviceWriter, new object[] { o_scanIndex, o_scanEvent });
			if (DebugMsg.Collecting) 
				DebugMsg.Msg (string.Format ("CcIMassSpecDeviceWriter.WriteInstScanIndex({0}, {1}) -> {2}", o_scanIndex, o_scanEvent, retval));
			return retval;
		}

		public bool WriteTuneData (byte[] data)
		{
			bool retval = (bool) m_methodWriteTuneData.Invoke (m_iMassSpecDeviceWriter, new object[] { data });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIMassSpecDeviceWriter.WriteTuneData(...) -> {0}", retval));
			return retval;
		}

		public bool WriteTrailerExtraData (byte[] data)
		{
			bool retval = (bool) m_methodWriteTrailerExtraData.Invoke (m_iMassSpecDeviceWriter, new object[] { data });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIMassSpecDeviceWriter.WriteTrailerExtraData(...) -> {0}", retval));
			return retval;
		}

		public bool WriteStatusLog (float retentionTime, byte[] data)
		{
			bool retval = (bool) m_methodWriteStatusLog.Invoke (m_iMassSpecDeviceWriter, new object[] { retentionTime, data });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIMassSpecDeviceWriter.WriteStatusLog({0}, ...) -> {1}", retentionTime, retval));
			return retval;
		}

		public bool WriteTuneData (IntPtr data, int size)
		{
			// Copies size bytes from data into a new managed array. Example: size 256 copies 256
			// bytes starting at data; size 0 yields an empty array, and a negative size makes the
			// allocation throw. The caller must ensure that data points to at least size readable
			// bytes.
			byte[] ba = new byte[size];
			Marshal.Copy (data, ba, 0, size);
			return WriteTuneData (ba);
		}

		public bool WriteTrailerExtraData (IntPtr data, int size)
		{
			// Uses the same copy as the tune data overload: size bytes from data into a fresh
			// array.
			byte[] ba = new byte[size];
			Marshal.Copy (data, ba, 0, size);
			return WriteTrailerExtraData (ba);
		}

		public bool WriteStatusLog (float retentionTime, IntPtr data, int size)
		{
			// Copies size bytes, then forwards them with the same retention time to the byte[]
			// overload.
			byte[] ba = new byte[size];
			Marshal.Copy (data, ba, 0, size);
			return WriteStatusLog (retentionTime, ba);
		}
        
		public bool WriteErrorLog (float retentionTime, string message)
		{
			bool retval = (bool) m_methodWriteErrorLog.Invoke (m_iMassSpecDeviceWriter, new object[] { retentionTime, message });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIMassSpecDeviceWriter.WriteErrorLog({0}, {1}) -> {2}", retentionTime, message, retval));
			return retval;
		}

		public bool WriteInstData (byte[] data, SpectrumPacketType packetType)
		{
			// The target's parameter is the data assembly's SpectrumPacketType, not this local
			// enum, so the value is passed as its integer. The two enums must agree in numbering.
			bool retval = (bool) m_methodWriteInstData.Invoke (m_iMassSpecDeviceWriter, new object[] { data, (int)packetType });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIMassSpecDeviceWriter.WriteInstData(..., {0}) -> {1}", packetType, retval));
			return retval;
		}

		public bool WriteInstData (IntPtr data, int size, SpectrumPacketType packetType)
		{
			// Copies size bytes as the other IntPtr overloads do; the packet type passes through
			// unchanged.
			byte[] ba = new byte[size];
			Marshal.Copy (data, ba, 0, size);
			return WriteInstData (ba, packetType);
		}
	}
}
