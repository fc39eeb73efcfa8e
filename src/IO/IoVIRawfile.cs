using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
	/// <summary>
	/// C# projection of the "IoVIRawfile" piece of Brimerel.Device.IO.dll assembly.
	/// For the documentation see the original assembly.
	/// </summary>
	internal class IoVIRawfile: IDisposable, IwIAnalogDeviceWriter
	{
		// References for several methods defined by IoVIRawfile type
		static Type m_viRawFileType;
		/// <summary>
		/// The cached assembly marks that all method handles below are resolved; it is set only
		/// after a successful LoadType(asm).
		/// </summary>
		static Assembly m_asm;
		static MethodInfo m_methodDispose;
		static MethodInfo m_methodAttachToRawFile;
		static MethodInfo m_methodWriteRawScanData;
		static MethodInfo m_methodClose;
		static MethodInfo m_methodWriteExpectedRunTime;
		static MethodInfo m_methodWriteInstID;
		
		/// <summary>
		/// Loads the appropriate type from the given external assembly.
		/// Stores a reference to assembly to internal variable for further usage.
		/// </summary>
		/// <param name="asm">Assembly to analyse and load the type from</param>
		/// <exception cref="ReflectionTypeLoadException">Thrown if the needed type (or parts of the
		/// type) is missing in the given assembly</exception>
		internal static void LoadType(Assembly asm)
		{
			// The parameter types of the writer methods live in the same external assembly, so
			// they are resolved first and then used to choose the exact overloads.
			m_viRawFileType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".VIRawfile");
			Type instrumentTypeType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".InstrumentType");
			Type uvScanDataType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".UVScanData");
			Type uvScanIndexType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".UVScanIndex");
			Type instIDType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".InstID");
			
			// Access the methods so the runtime builds the metadata
			m_viRawFileType.GetMethods();

			// Store references to used methods
			m_methodDispose = m_viRawFileType.GetMethod("Dispose", new Type[] {});
			// The overload is matched on (string, InstrumentType); IoInstrumentType values are
			// passed in that slot when invoked.
			m_methodAttachToRawFile = m_viRawFileType.GetMethod("AttachToRawFile", new Type[] {typeof(string), instrumentTypeType});
			// Scan data and scan index must be the external UVScanData and UVScanIndex objects,
			// which is why callers unwrap the projections through GetObject().
			m_methodWriteRawScanData = m_viRawFileType.GetMethod("WriteRawScanData", new Type[] {uvScanDataType, uvScanIndexType});
			m_methodClose = m_viRawFileType.GetMethod("Close", new Type[] {});
			m_methodWriteExpectedRunTime = m_viRawFileType.GetMethod("WriteExpectedRunTime", new Type[] {typeof(double)});
			m_methodWriteInstID = m_viRawFileType.GetMethod("WriteInstID", new Type[] {instIDType});

			// If there was a problem getting at least one of the methods - can't do the job
			if (m_methodDispose == null
					|| m_methodAttachToRawFile == null
							|| m_methodWriteRawScanData == null
									|| m_methodClose == null
											|| m_methodWriteExpectedRunTime == null
													|| m_methodWriteInstID == null)
			{
				// If any single method is missing, the whole type is treated as unusable and
				// nothing is partly bound.
				throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of VIRawfile from "
					+ asm.GetName());
			}
		}
		
		/// <summary>
		/// Loads the appropriate type from assembly loaded.
		/// </summary>
		/// <exception cref="ReflectionTypeLoadException">Thrown if the needed type (or parts of the
		/// type) is missing in the external assembly</exception>
		internal static void LoadType()
		{
			// Double-checked only by null; a second thread can run LoadType(asm) again, which
			// rebinds the same members.
			if (m_asm == null)
			{
				Assembly asm = AssemblyHelper.IoAssembly;
				LoadType(asm);
				m_asm = asm;
			}
		}
		
		/// <summary>
		/// Creates an instance of the C# projection of the assembly type
		/// "IoVIRawfile" from the Brimerel.Device.IO.dll assembly and calls
		/// the default constructor. The default constructor takes no params.
		/// </summary>
		/// <exception cref="ReflectionTypeLoadException">Creation of this C# projection failed.</exception>
		internal IoVIRawfile()
		{
			// LoadType throws ReflectionTypeLoadException before any external object is created,
			// so a failed construction leaves nothing to dispose.
			LoadType();  // throws
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("Creating IoVIRawfile()"));
			// The external writer is built with its parameterless constructor; this instance owns
			// it until Dispose.
			m_viRawfileObject = AssemblyHelper.CreateAssemblyTypeObject(m_viRawFileType,
				new Type[] {}, new object[] {});
		}
		
		#region IDisposable Members
		// references to objects living inside the external (C++ wrapped) assembly
		private object m_viRawfileObject;

		/// <summary>
		/// The finalizer passes false, so the external Close and Dispose are never invoked from the
		/// finalizer thread.
		/// </summary>
		~IoVIRawfile()
		{
			Dispose(false);
		}

		protected virtual void Dispose( bool disposeEvenManagedStuff)
		{
			if (DebugMsg.Collecting)
				DebugMsg.Msg("IoVIRawfile.Dispose");
			// The field is cleared after the external calls below, so a repeated Dispose call finds
			// it null and never reaches the external object twice.
			object wrapped = m_viRawfileObject;
			// Both calls below run only for an explicit Dispose(true) on a live object; the
			// finalizer path only drops the reference.
			if (wrapped != null && m_methodDispose != null && disposeEvenManagedStuff)
			{
				// sometimes the Dispose() crashes under NUnit loader, when the assembly/application
				// already exited, and the C++ wrapper is accessed after its AppDomain is detached!!!
				try
				{
					// some devices after Close() can't Dispose() unless they are closed
					Close();
				}
				catch {}
				// Close has run against m_viRawfileObject, which is still set, so the external
				// object is closed before this Dispose call.
				try
				{
					// Exceptions from the external Dispose are swallowed so disposal never throws
					// to the caller.
					m_methodDispose.Invoke(wrapped, null);
				}
				catch {}
			}
			m_viRawfileObject = null;
		}

		/// <summary>
		/// All unmanaged resources are freed by calling Dispose().
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed only after cleanup, so a throwing Dispose(true) would
			// still leave the finalizer to run.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Members

		#region IwIAnalogDeviceWriter  methods
		/// <summary>
		/// Make a call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// For documentation on the raw file structure please refer to IO.dll.
		/// Prepares the writer for generating the external raw file - I/O Assembly.
		/// </summary>
		/// <param name="fileName">The file to write the data to</param>
		/// <param name="instrument">Device type to write the data for</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		internal bool AttachToRawFile(string fileName, IoInstrumentType instrument)
		{
			// The enum is passed as int, which reflection converts to the external InstrumentType.
			object[] passingParams = new object[] {fileName, (int)instrument};

			// A null wrapped object, as after Dispose, makes Invoke throw instead of returning
			// false.
			bool retval = (bool) m_methodAttachToRawFile.Invoke(m_viRawfileObject, passingParams);
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVIRawfile.AttachToRawFile({0}, {1}) -> {2}", fileName, (int)instrument, retval));
			return retval;
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteInstExpectedRunTime()
		/// </summary>
		/// <param name="expectedRunTime">Expected length of the acquisition performed by the device.</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		bool WriteExpectedRunTime(double expectedRunTime)
		{
			// The double is boxed into the argument array exactly as the external signature
			// expects.
			object[] passingParams = new object[] {expectedRunTime};

			bool retval = (bool) m_methodWriteExpectedRunTime.Invoke(m_viRawfileObject, passingParams);
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVIRawfile.WriteExpectedRunTime({0}) -> {1}", expectedRunTime, retval));
			return retval;
		}

		/// <summary>
		/// Make a call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// For documentation on the raw file structure please refer to IO.dll.
		/// Writes the estimated total length of the acquisition performed by the device.
		/// </summary>
		/// <param name="runtime">Expected length of the acquisition performed by the device.</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteInstExpectedRunTime(double runtime)
		{
			// The public name matches the writer interface; the work is done by the private
			// reflection backend.
			return WriteExpectedRunTime(runtime);
		}

		/// <summary>
		/// Invoking the call through reflection - backend to WriteInstrumentInfo()
		/// </summary>
		/// <param name="instrument">
		/// Instrument information. Parameters such as the lock mass values and the vendor's
		/// specific instrument data item collection are stored with the instrument information. 
		/// </param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteInstID(IoInstId instrument)
		{
			// A null instrument throws NullReferenceException here, before the external call is
			// made.
			object[] passingParams = new object[] {instrument.GetObject()};

			bool retval = (bool) m_methodWriteInstID.Invoke(m_viRawfileObject, passingParams);
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVIRawfile.WriteInstID({0}) -> {1}", instrument, retval));
			return retval;
		}

		/// <summary>
		/// Make a call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// For documentation on the raw file structure please refer to IO.dll.
		/// Writes information about the instrument.
		/// </summary>
		/// <param name="instrumentData">Implementation of IwInstrumentData holding the instrument data</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteInstrumentInfo(IwInstrumentData instrumentData)
		{
			// The cast requires the instrument data to be an IoInstId; any other IwInstrumentData
			// implementation throws InvalidCastException.
			return WriteInstID((IoInstId)instrumentData);
		}

		/// <summary>
		/// Make a call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// For documentation on the raw file structure please refer to IO.dll.
		/// Closes the RAW file.
		/// </summary>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private void Close()
		{
			// Dispose calls Close before it clears the wrapped field; after Dispose the null check
			// below skips the external call.
			if (DebugMsg.Collecting)
				DebugMsg.Msg("IoVIRawfile.Close");
			if (m_viRawfileObject != null)
				m_methodClose.Invoke(m_viRawfileObject, null);
		}

		/// <summary>
		/// Make a call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// For documentation on the raw file structure please refer to IO.dll.
		/// Writes raw scan data along with the appropriate index.
		/// </summary>
		/// <param name="data">Scan data to write</param>
		/// <param name="index">Index information to associate with the scan</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.</exception>
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		private bool WriteRawScanData(IoUVScanData data, IoAnalogScanIndex index)
		{
			// Both projections are unwrapped because the external method accepts only its own
			// UVScanData and UVScanIndex objects.
			bool retval = (bool) m_methodWriteRawScanData.Invoke(m_viRawfileObject, new object[] {data.GetObject(), index.GetObject()});
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("IoVIRawfile.WriteRawScanData(...) -> {0}", retval));
			return retval;
		}

		/// <summary>
		/// Make the call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// For documentation on the raw file structure please refer to IO.dll.
		/// Writes instrument scan data written in the profile format.
		/// </summary>
		/// <param name="instData">Intensities to write of the size NumberOfChannels</param>
		/// <param name="scanIndex">Some information about the chromatography state at time of the scan</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteInstData(double[] instData, IwAnalogScanIndex scanIndex)
		{
			// A new scan data object is built for every call; the intensities are copied into it
			// before the write.
			IoUVScanData dataFormat = new IoUVScanData();
			dataFormat.WriteData(instData);
			// The index must be an IoAnalogScanIndex created by this wrapper, otherwise the cast
			// throws InvalidCastException.
			return WriteRawScanData(dataFormat, (IoAnalogScanIndex) scanIndex);
		}

		/// <summary>
		/// Make a call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// Complicated interface between C++ and .NET breaks the data types, so that this passes as empty data
		/// header, which also means, no status log will be possible to write.
		/// </summary>
		/// <param name="headerItems">An array of header items that defines the structure of (and perhaps
		/// the data of) a generic data header.</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteStatusLogHeader(IwHeaderItem[] headerItems)
		{
			// A null or empty header array is accepted as a no-op; any real item makes the call
			// throw NotSupportedException.
			if (headerItems != null && headerItems.Length != 0)
				throw new NotSupportedException("Writing status log for the analog channels is not supported.");
			// Returning true lets generic writer code proceed when it has no status log to
			// declare.
			return true;  // as if OK
		}

		/// <summary>
		/// Make a call to the Prometheus engine via the IoWrapper (to access the external assembly).
		/// </summary>
		/// <param name="comment1">The first string describes the instrument. 
		/// For example: "Brimerel Scientific LTQ Classic"</param>
		/// <param name="comment2">The second string describes the capillary temperature, m/z window,
		/// charge state, ad infinitum, depending on what is installed in your LC- MS/MS and what
		/// exactly is being reported in the sequence log</param>
		/// <returns>True when the call succeeded.</returns>
		/// <exception cref="MissingMethodException">The method/property is not available by reflection.
		/// <exception cref="Exception">In case of any problem when doing marshalling from and to unmanaged code.</exception>
		public bool WriteInstComments(string comment1, string comment2)
		{
			// Null or empty comments are accepted silently; any text in either one makes the call
			// throw NotSupportedException.
			if (!string.IsNullOrEmpty(comment1) || !string.IsNullOrEmpty(comment2))
				throw new NotSupportedException("Writing comments the analog channels is not supported.");
			// Returning true lets generic writer code proceed when it has no comments to write.
			return true;  // as if OK
		}
		#endregion IwIAnalogDeviceWriter members
	}
}
