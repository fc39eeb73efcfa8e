using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Brimerel.Prometheus.IoWrapper.IO
{
	/// <summary>
	/// C# projection of the "IoVirtualMs" piece of Brimerel.Device.IO.dll assembly.
	/// For the documentation see the original assembly.
	/// </summary>
	internal class IoVirtualMs: IDisposable, IwIMassSpecDeviceWriter
	{
		// References for several methods defined by IoVirtualMs type
		static Type m_virtualMsType;
		/// <summary>
		/// The cached assembly is set only after a successful LoadType(asm), so a failed load is
		/// retried on the next construction.
		/// </summary>
		static Assembly m_asm;
		static MethodInfo m_methodDispose;
		static MethodInfo m_methodClose;
		static MethodInfo m_methodWriteInstIDData;
		static MethodInfo m_methodWriteInstExpectedRunTime;
		static MethodInfo m_methodWriteInstMassResolution;
		static MethodInfo m_methodWriteTrailerHeader;
		static MethodInfo m_methodWriteStatusLogHeader;
		static MethodInfo m_methodWriteTuneDataHeader;
		static MethodInfo m_methodWriteTrailerExtraData;
		static MethodInfo m_methodWriteStatusLog;
		static MethodInfo m_methodWriteTuneData;
		static MethodInfo m_methodWriteInstData;
		static MethodInfo m_methodWriteInstScanIndex;
		static MethodInfo m_methodWriteErrorLog;
		static MethodInfo m_methodWriteScanEventData;
		static MethodInfo m_methodRunHeaderObject;
		static MethodInfo m_methodReturnRunHeaderObject;
		
		/// <summary>
		/// Loads the appropriate type from the given external assembly.
		/// Stores a reference to assembly to internal variable for further usage.
		/// </summary>
		/// <param name="asm">Assembly to analyse and load the type from</param>
		/// <exception cref="ReflectionTypeLoadException">Thrown if the needed type (or parts of the
		/// type) is missing in the given assembly</exception>
		internal static void LoadType(Assembly asm)
		{
			// The run header type is loaded first because its inner type is needed below to match
			// ReturnRunHeaderObject.
			IoRunHeader.LoadType(asm);
			m_virtualMsType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".VirtualMS");
			Type instIDType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".InstID");
			Type genericDataHeaderType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".GenericDataHeader");
			Type scanIndexType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ScanIndex");
			Type scanEventType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ScanEvent");
			Type errorLogItemDataType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ErrorLogItemData");
			// RUNHEADERINFO will be just declared - not referenced; we use WRAPPED values instead to set stuff
			// But we need to reference it to obtain its object (which is of the type defined in IO.dll)
			Type runHeaderInfoType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".RUNHEADERINFO");
			// Each parameter type is resolved from the same assembly so that the GetMethod lookups
			// below bind to exact overloads.
			Type msScanEventsType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".MsScanEvents");
			
			// Access the methods so the runtime builds the metadata
			m_virtualMsType.GetMethods();

			// Store references to used methods
			m_methodDispose = m_virtualMsType.GetMethod("Dispose", new Type[] {});
			// Dispose is looked up but is not part of the null check; when it is missing,
			// Dispose(true) only drops the reference.
			m_methodClose = m_virtualMsType.GetMethod("Close", new Type[] {});
			m_methodWriteInstIDData = m_virtualMsType.GetMethod("WriteInstIDData", new Type[] {instIDType});
			m_methodWriteInstExpectedRunTime = m_virtualMsType.GetMethod("WriteInstExpectedRunTime", new Type[] {typeof(double)});
			m_methodWriteInstMassResolution = m_virtualMsType.GetMethod("WriteInstMassResolution", new Type[] {typeof(double)});
			m_methodWriteTrailerHeader = m_virtualMsType.GetMethod("WriteTrailerHeader", new Type[] {genericDataHeaderType});
			m_methodWriteStatusLogHeader = m_virtualMsType.GetMethod("WriteStatusLogHeader", new Type[] {genericDataHeaderType});
			m_methodWriteTuneDataHeader = m_virtualMsType.GetMethod("WriteTuneDataHeader", new Type[] {genericDataHeaderType});
			// The buffer methods take a raw IntPtr, so callers must keep the memory pinned for the
			// duration of the call.
			m_methodWriteTrailerExtraData = m_virtualMsType.GetMethod("WriteTrailerExtraData", new Type[] {typeof(IntPtr)});
			m_methodWriteStatusLog = m_virtualMsType.GetMethod("WriteStatusLog", new Type[] {typeof(float), typeof(IntPtr)});
			m_methodWriteTuneData = m_virtualMsType.GetMethod("WriteTuneData", new Type[] {typeof(IntPtr)});
			// WriteInstData takes address, byte size and packet type as an int, which is why the
			// enum is cast when invoked.
			m_methodWriteInstData = m_virtualMsType.GetMethod("WriteInstData", new Type[] {typeof(IntPtr), typeof(int), typeof(int)});
			m_methodWriteInstScanIndex = m_virtualMsType.GetMethod("WriteInstScanIndex", new Type[] {scanIndexType, scanEventType});
			m_methodWriteErrorLog = m_virtualMsType.GetMethod("WriteErrorLog", new Type[] {errorLogItemDataType});
			m_methodWriteScanEventData = m_virtualMsType.GetMethod("WriteScanEventData", new Type[] {msScanEventsType});
			m_methodRunHeaderObject = m_virtualMsType.GetMethod("RunHeaderObject", new Type[] {});
			// IoRunHeader.InnerType is valid here only because IoRunHeader.LoadType(asm) ran at
			// the start of this method.
			m_methodReturnRunHeaderObject = m_virtualMsType.GetMethod("ReturnRunHeaderObject", new Type[] {IoRunHeader.InnerType});

			// If there was a problem getting at least one of the methods - can't do the job
			if (m_methodClose == null
					|| m_methodWriteInstIDData == null
							|| m_methodWriteInstExpectedRunTime == null
									|| m_methodWriteInstMassResolution == null
											|| m_methodWriteTrailerHeader == null
													|| m_methodWriteStatusLogHeader == null
															|| m_methodWriteTuneDataHeader == null
																	|| m_methodWriteTrailerExtraData == null
																			|| m_methodWriteStatusLog == null
																				|| m_methodWriteTuneData == null
																					|| m_methodWriteInstData == null
																						|| m_methodWriteInstScanIndex == null
																							|| m_methodWriteErrorLog == null
																								|| m_methodWriteScanEventData == null
																									|| m_methodRunHeaderObject == null
																										|| m_methodReturnRunHeaderObject == null)
			{
				// Any one missing method makes the whole VirtualMS projection unusable.
				throw new ReflectionTypeLoadException(new Type[0], new Exception[0],
					"Error loading all properties of VirtualMS from " + asm.GetName());
			}
		}
		
		/// <summary>
		/// Loads the appropriate type from assembly loaded.
		/// </summary>
		/// <exception cref="ReflectionTypeLoadException">Thrown if the needed type (or parts of the
		/// type) is missing in the external assembly</exception>
		internal static void LoadType()
		{
			// Loading is skipped once m_asm is set; until then every construction retries the full
			// load.
			if (m_asm == null)
			{
				Assembly asm = AssemblyHelper.IoAssembly;
				LoadType(asm);
				m_asm = asm;
			}
		}
		
		/// <summary>
		/// Creates an instance of the C# projection of the assembly type
		/// "IoVirtualMs" from the Brimerel.Device.IO.dll assembly and calls
		/// its constructor.
		/// </summary>
		/// <param name="filename">File name to be used for the new .RAW data file</param>
		/// <param name="controllerIndex">An index distinguishing individual controllers</param>
		/// <param name="inAcquisition">Distinguishes live acquisition run from a file conversion</param>
		/// <exception cref="ReflectionTypeLoadException">Creation of this C# projection failed.</exception>
		internal IoVirtualMs(string filename, int controllerIndex, bool inAcquisition)
		{
			// LoadType throws before the external object is created, so a failed construction owns
			// nothing.
			LoadType();  // throws
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("Creating IoVirtualMs({0}, {1}, {2})", filename, controllerIndex, inAcquisition));
			// The constructor is matched on (string, int, bool); changing the order of the
			// arguments would fail the lookup.
			m_virtualMs = AssemblyHelper.CreateAssemblyTypeObject(m_virtualMsType, new Type[] {typeof(string), typeof(int), typeof(bool)},
				new object[] {filename, controllerIndex, inAcquisition});
		}
		
		#region IDisposable Members
		// references to objects living inside the external (C++ wrapped) assembly
		private object m_virtualMs;

		/// <summary>
		/// The finalizer passes false, so the external Dispose is never invoked from the finalizer
		/// thread.
		/// </summary>
		~IoVirtualMs()
		{
			Dispose(false);
		}

		protected void Dispose(bool disposeEvenManagedStuff)
		{
			if (DebugMsg.Collecting)
				DebugMsg.Msg("IoVirtualMs.Dispose");
			// The field is cleared first, so later Close or write calls see null and Dispose runs
			// at most once against the external object.
			object wrapped = m_virtualMs;
			m_virtualMs = null;
			// Unlike the analog writer, this path does not call Close first; callers that need the
			// file finished call Close before Dispose.
			if (wrapped != null && m_methodDispose != null && disposeEvenManagedStuff)
			{
				// sometimes the Dispose() crashes under NUnit loader, when the assembly/application
				// already exited, and the C++ wrapper is accessed after its AppDomain is detached!!!
				try
				{
					// Any exception from the external Dispose is swallowed so disposal never
					// throws.
					m_methodDispose.Invoke(wrapped, null);
				}
				catch {}  // what can be done here?
			}
		}

		/// <summary>
		/// All unmanaged resources are freed by calling Dispose().
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed only after cleanup has run.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Members

		#region IwIMassSpecDeviceWriter methods
		/// <summary>
		/// Make the call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// For documentation on the raw file structure please refer to IO.dll.
		/// Invoking the close call through reflection - backend to Close()
		/// </summary>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public void Close()
		{
			if (DebugMsg.Collecting)
				DebugMsg.Msg("IoVirtualMs.Close");
			// After Dispose the field is null and Close does nothing instead of throwing.
			if (m_virtualMs != null)
				m_methodClose.Invoke(m_virtualMs, null);
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteInstIDData()
		/// </summary>
		/// <param name="instId">Instrument ID item</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteInstIDData(IoInstId instId)
		{
			// A null instId is passed through as a null argument; the external method decides how
			// it handles that.
			object obj = instId == null ? null : instId.GetObject();
			bool retval = (bool) m_methodWriteInstIDData.Invoke(m_virtualMs, new object[] {obj});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteInstIDData({0}) -> {1}", instId, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteInstExpectedRunTime()
		/// </summary>
		/// <param name="runtime">Expected length of the acquisition performed by the device.</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteInstExpectedRunTime(double runtime)
		{
			// The double is boxed to match the WriteInstExpectedRunTime(double) overload.
			bool retval = (bool) m_methodWriteInstExpectedRunTime.Invoke(m_virtualMs, new object[] {runtime});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteInstExpectedRunTime({0}) -> {1}", runtime, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteInstMassResolution()
		/// </summary>
		/// <param name="halfPeakWidth">The resolution defined in the middle of the mass spectrum - at 400 Da.</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteInstMassResolution(double halfPeakWidth)
		{
			// The value goes to the external writer unchanged; no range check is done here.
			bool retval = (bool) m_methodWriteInstMassResolution.Invoke(m_virtualMs, new object[] {halfPeakWidth});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteInstMassResolution({0}) -> {1}", halfPeakWidth, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteTrailerHeader()
		/// </summary>
		/// <param name="genericDataHeader">The structure of the block of extra data provided in the trailer of each scan.</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteTrailerHeader(IoGenericDataHeader genericDataHeader)
		{
			// A null header is forwarded as null, which PrepareForRun uses when no trailer items
			// are defined.
			object obj = genericDataHeader == null ? null : genericDataHeader.GetGenericDataHeader();
			bool retval = (bool) m_methodWriteTrailerHeader.Invoke(m_virtualMs, new object[] {obj});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteTrailerHeader({0}) -> {1}", genericDataHeader, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteStatusLogHeader()
		/// </summary>
		/// <param name="genericDataHeader">The structure of the status log</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteStatusLogHeader(IoGenericDataHeader genericDataHeader)
		{
			// A null header is forwarded as null, which PrepareForRun uses when no status log
			// items are defined.
			object obj = genericDataHeader == null ? null : genericDataHeader.GetGenericDataHeader();
			bool retval = (bool) m_methodWriteStatusLogHeader.Invoke(m_virtualMs, new object[] {obj});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteStatusLogHeader({0}) -> {1}", genericDataHeader, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteTuneDataHeader()
		/// </summary>
		/// <param name="genericDataHeader">The structure of the tune data</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteTuneDataHeader(IoGenericDataHeader genericDataHeader)
		{
			// A null header is forwarded as null, which PrepareForRun uses when no tune items are
			// defined.
			object obj = genericDataHeader == null ? null : genericDataHeader.GetGenericDataHeader();
			bool retval = (bool) m_methodWriteTuneDataHeader.Invoke(m_virtualMs, new object[] {obj});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteTuneDataHeader({0}) -> {1}", genericDataHeader, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteTrailerExtraData()
		/// </summary>
		/// <param name="buf">A pointer to the structure of the block of extra data provided in the trailer of each scan.</param>
		/// <param name="size">Size of the wrote data</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteTrailerExtraData(IntPtr buf, int size)
		{
			// IO.dll wants the IntPtr itself to be passed through the invoke.
			bool retval = (bool) m_methodWriteTrailerExtraData.Invoke(m_virtualMs, new object[]
			{
				buf
			});
			// The size argument is not passed to the external method, which takes only the
			// pointer.
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteTrailerExtraData({0}) -> {1}", buf, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteStatusLog()
		/// </summary>
		/// <param name="retTime">Retention time of the status log</param>
		/// <param name="buf">Data acquired at the status log time</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteStatusLog(float retTime, IntPtr buf, int size)
		{
			// Only retention time and pointer are passed; the external signature has no size
			// parameter.
			bool retval = (bool) m_methodWriteStatusLog.Invoke(m_virtualMs, new object[] {retTime, buf});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteStatusLog({0}, {1}) -> {2}", retTime, buf, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteTuneData()
		/// </summary>
		/// <param name="buf">Tuning parameters as acquired</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteTuneData(IntPtr buf, int size)
		{
			// Only the pointer is passed; the external signature has no size parameter.
			bool retval = (bool) m_methodWriteTuneData.Invoke(m_virtualMs, new object[] {buf});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteTuneData({0}) -> {1}", buf, retval));
			return retval;
		}

		/// <summary>
		/// Passes the data array while passing the reference to it - through the pinned block of memory,
		/// so that the consumer code could access the block of memory as it is long living.
		/// </summary>
		/// <param name="data">byte array to pass</param>
		/// <returns>true when operation was successful</returns>
		public bool WriteTuneData(byte[] data)
		{
			// The array is pinned only for the length of the call; the handle is freed in finally,
			// so the external code must not keep the address after returning. A null array throws
			// before pinning.
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				// The length passed in is data.Length in bytes, for example 128 for a 128-byte
				// block.
				return WriteTuneData(handle.AddrOfPinnedObject(), data.Length);
			}
			finally
			{
				// Freeing in finally unpins the array even when the reflected call throws.
				handle.Free();
			}
		}

		/// <summary>
		/// Passes the data array while passing the reference to it - through the pinned block of memory,
		/// so that the consumer code could access the block of memory as it is long living.
		/// </summary>
		/// <param name="data">byte array to pass</param>
		/// <returns>true when operation was successful</returns>
		public bool WriteTrailerExtraData(byte[] data)
		{
			// The pin lasts only until the call returns; the address must not be kept by the
			// callee.
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				// The length is forwarded, but the IntPtr overload does not pass it on to the
				// external method.
				return WriteTrailerExtraData(handle.AddrOfPinnedObject(), data.Length);
			}
			finally
			{
				// Freeing in finally unpins the array on both success and failure.
				handle.Free();
			}
		}

		/// <summary>
		/// Passes the data array while passing the reference to it - through the pinned block of memory,
		/// so that the consumer code could access the block of memory as it is long living.
		/// </summary>
		/// <param name="data">byte array to pass</param>
		/// <returns>true when operation was successful</returns>
		public bool WriteStatusLog(float retentionTime, byte[] data)
		{
			// The pin lasts only until the call returns.
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				// The retention time is passed through unchanged alongside the pinned address.
				return WriteStatusLog(retentionTime, handle.AddrOfPinnedObject(), data.Length);
			}
			finally
			{
				// Freeing in finally unpins the array on both success and failure.
				handle.Free();
			}
		}

		
		/// <summary>
		/// Invoking the call through reflection - backend to WriteInstData()
		/// Writes instrument scan data written in the profile format.
		/// </summary>
		/// <param name="baseAddress">Starting address of the data to write</param>
		/// <param name="size">Maximum size of the data to write in bytes</param>
		/// <param name="packetType">Format type of the data (profile, centroid, etc.)</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.</exception>
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteInstData(IntPtr baseAddress, int size, SpectrumPacketType packetType)
		{
			// The packet type enum is cast to int because the external method was bound with an
			// int parameter.
			bool retval = (bool) m_methodWriteInstData.Invoke(m_virtualMs, new object[]
			{
				baseAddress, size, (int) packetType
			});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteInstData({0}, {1}, {2}) -> {3}", baseAddress, size, packetType, retval));
			return retval;
		}

		/// <summary>
		/// Passes the data array while passing the reference to it - through the pinned block of memory,
		/// so that the consumer code could access the block of memory as it is long living.
		/// </summary>
		/// <param name="data">byte array to pass</param>
		/// <returns>true when operation was successful</returns>
		public bool WriteInstData(byte[] data, SpectrumPacketType packetType)
		{
			// The array is pinned only for the call; size is its length in bytes, for example 4000
			// for 4000 bytes.
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				// The pinned address stays valid only until this call returns.
				return WriteInstData(handle.AddrOfPinnedObject(), data.Length, packetType);
			}
			finally
			{
				// Freeing in finally unpins the array even if the write throws.
				handle.Free();
			}
		}


		/// <summary>
		/// Invoking the call through reflection - backend to WriteInstScanIndex()
		/// </summary>
		/// <param name="scanIndex">Index information about a spectra</param>
		/// <param name="scanEvent">Event information about a spectra</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.</exception>
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteInstScanIndex(IwScanStatistics scanIndex, IwScanEventBuilder scanEvent)
		{
			// Non-null arguments must be the IoScanIndex and IoScanEvent projections, otherwise
			// the cast throws InvalidCastException; nulls are passed through.
			object o0 = scanIndex == null ? null : ((IoScanIndex) scanIndex).GetObject();
			object o1 = scanEvent == null ? null : ((IoScanEvent) scanEvent).GetObject();
			// Index and event are written together in one external call, in this argument order.
			bool retval = (bool) m_methodWriteInstScanIndex.Invoke(m_virtualMs, new object[] {o0, o1});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteInstScanIndex(scanIndex, scanEvent, retval = {0}", retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteErrorLog()
		/// </summary>
		/// <param name="item">Error item to write</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteErrorLog(IoErrorLogItemData item)
		{
			// A null item is forwarded as null to the external method.
			object obj = item == null ? null : item.GetObject();
			bool retval = (bool) m_methodWriteErrorLog.Invoke(m_virtualMs, new object[] {obj});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteErrorLog(item) -> {0}", retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteErrorLog()
		/// </summary>
		/// <param name="retentionTime">retention time of the error</param>
		/// <param name="message">provides the reason the error occurred</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteErrorLog(float retentionTime, string message)
		{
			// A new error item is built per call from the retention time and message.
			return WriteErrorLog(new IoErrorLogItemData(retentionTime, message));
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteScanEventData()
		/// Invokes general function to write scan events
		/// </summary>
		/// <param name="item">Item for scan description</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteScanEventData(IoMsScanEvents item)
		{
			// A null item is forwarded as null to the external method.
			object obj = item == null ? null : item.GetObject();
			bool retval = (bool) m_methodWriteScanEventData.Invoke(m_virtualMs, new object[] {obj});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.WriteScanEventData(item) -> {0}", retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to RunHeaderObject()
		/// Gets the run header object that is used to write information to the run header
		/// and then returned to the VirtualMS method ReturnRunHeader prior to finalizing.
		/// </summary>
		/// <returns>Run header meta information previously taken out of the device driver</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private IoRunHeader RunHeaderObject()
		{
			// The returned run header keeps a reference to this writer so it can hand itself back
			// through SynchronizeRunHeaderObject.
			IoRunHeader retval = new IoRunHeader(this, m_methodRunHeaderObject.Invoke(m_virtualMs, null));
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.RunHeaderObject() -> {0}", retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to ReturnRunHeaderObject()
		/// Accepts the run header object to perform updated with information to the run
		/// header and then finalizing.
		/// This method should be run to return the run header object taken from RunHeaderObject()
		/// </summary>
		/// <param name="runHeader">Run header info previously taken out of the device driver</param>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		internal void SynchronizeRunHeaderObject(IoRunHeader runHeader)
		{
			// The external object must be the one obtained from RunHeaderObject on this same
			// writer; its updated fields are committed only by this call.
			m_methodReturnRunHeaderObject.Invoke(m_virtualMs, new object[] {runHeader.GetObject()});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVirtualMs.ReturnRunHeaderObject(" + runHeader.GetObject() + ")"));
		}

		#region IFieldFactory Members
		/// <summary>
		/// Invoking the series of calls (through reflection) of
		/// Make all initializations before the run or reinit the instance.
		/// </summary>
		/// <param name="instrumentId">Instrument ID item</param>
		/// <param name="headers">Implementations of the set of defined instrument specific headers</param>
		/// <param name="runHeaderInfo">Implementation of the run header fields required to set a single
		/// data structure for the run header</param>
		/// <param name="methodScanEvents">Implementation of defined scan events for this instrument</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool PrepareForRun(IwInstrumentData instrumentId, IwMassSpecGenericHeaders headers, IwMassSpecRunHeaderInfo runHeaderInfo,
			IwScanEventsBuilder methodScanEvents)
		{
			// The steps run in a fixed order and stop at the first false, so a failure leaves
			// later headers unwritten.
			if (!WriteInstIDData((IoInstId) instrumentId)) return false;
			// The cast requires an IoMsScanEvents; other builder implementations throw
			// InvalidCastException.
			if (!WriteScanEventData((IoMsScanEvents) methodScanEvents)) return false;
			// The expected run time is clamped to at least 0.1; for example 0 or -5 becomes 0.1,
			// while 12.5 stays 12.5.
			if (!WriteInstExpectedRunTime(Math.Max(0.1, runHeaderInfo.ExpectedRunTime))) return false;
			if (!WriteInstMassResolution(runHeaderInfo.MassResolution)) return false;
			
			// The run header is fetched only after the instrument data, scan events, run time and
			// resolution were written successfully.
			IoRunHeader runHeader = RunHeaderObject();
			// Precision is always copied; the comments are copied only when non-empty, so blanks
			// keep the run header's current text.
			runHeader.FilterMassPrecision = runHeaderInfo.Precision;
			if (!string.IsNullOrEmpty(runHeaderInfo.Comment1)) runHeader.Comment1 = runHeaderInfo.Comment1;
			if (!string.IsNullOrEmpty(runHeaderInfo.Comment2)) runHeader.Comment2 = runHeaderInfo.Comment2;
			// Tune header can be passed as null
			IoGenericDataHeader dataHeader;
			// Each header array may be null, which writes a null header; an empty array writes a
			// header with zero fields.
			IwHeaderItem[] items = headers.TuneHeader;
			if (items == null)
			{
				if (!WriteTuneDataHeader(null)) return false;
			}
			else
			{
				dataHeader = new IoGenericDataHeader();
				// The field count must be set before ItemData fills slots 0 to Length-1.
				dataHeader.Fields = items.Length;
				for (int idx = 0; idx < items.Length; idx++)
				{
					// Every item must be an IoHeaderItem; any other IwHeaderItem throws
					// InvalidCastException.
					IoHeaderItem item = (IoHeaderItem) items[idx];
					dataHeader.ItemData(idx, item.Label, item.DataType, item.StringLengthOrPrecision, item.IsScientificNotation);
				}
				if (!WriteTuneDataHeader(dataHeader)) return false;
			}
			// Trailer header can be passed as null
			items = headers.TrailerExtraHeader;
			if (items == null)
			{
				if (!WriteTrailerHeader(null)) return false;
			}
			else
			{
				// A fresh header object is built for each kind, so tune, trailer and status
				// definitions never share fields.
				dataHeader = new IoGenericDataHeader();
				dataHeader.Fields = items.Length;
				for (int idx = 0; idx < items.Length; idx++)
				{
					IoHeaderItem item = (IoHeaderItem) items[idx];
					dataHeader.ItemData(idx, item.Label, item.DataType, item.StringLengthOrPrecision, item.IsScientificNotation);
				}
				if (!WriteTrailerHeader(dataHeader)) return false;
			}
			// Status header can be passed as null
			items = headers.StatusLogHeader;
			if (items == null)
			{
				if (!WriteStatusLogHeader(null)) return false;
			}
			else
			{
				// The status log header is written last, after the tune and trailer headers.
				dataHeader = new IoGenericDataHeader();
				dataHeader.Fields = items.Length;
				for (int idx = 0; idx < items.Length; idx++)
				{
					IoHeaderItem item = (IoHeaderItem) items[idx];
					dataHeader.ItemData(idx, item.Label, item.DataType, item.StringLengthOrPrecision, item.IsScientificNotation);
				}
				if (!WriteStatusLogHeader(dataHeader)) return false;
			}
			// Changes made to runHeader in this method are not returned here; they take effect
			// only when SynchronizeRunHeaderObject is called with it.
			return true;
		}
		#endregion
		#endregion IwIMassSpecDeviceWriter methods
	}
}
