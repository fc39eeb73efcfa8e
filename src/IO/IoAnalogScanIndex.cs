using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
	/// <summary>
	/// C# projection of the "IoAnalogScanIndex" piece of Brimerel.Device.IO.dll assembly.
	/// For the documentation see the original assembly.
	/// </summary>
	internal class IoAnalogScanIndex: IwAnalogScanIndex
	{
		/// <summary>
		/// holds the specific type loaded from an external assembly.
		/// </summary>
		static Type m_analogScanIndexType;
		
		/// <summary>
		/// holds the external assembly from where <code>m_analogScanIndexType</code> was loaded.
		/// </summary>
		static Assembly m_asm;

		// Several references to the stuff in m_analogScanIndexType type.
		static ConstructorInfo m_ctor;
		static PropertyInfo  m_numberOfChannels;
		static PropertyInfo  m_packetType;
		static PropertyInfo  m_startTime;
		static PropertyInfo  m_tic;


		/// <summary>
		/// Loads the appropriate type from the given external assembly.
		/// Stores a reference to assembly to internal variable for further usage.
		/// </summary>
		/// <param name="asm">Assembly to analyse and load the type from</param>
		/// <exception cref="ReflectionTypeLoadException">Thrown if the needed type (or parts of the
		/// type) is missing in the given assembly</exception>
		internal static void LoadType(Assembly asm)
		{
			// The type is resolved by name inside the I/O assembly; a missing type surfaces from
			// AssemblyHelper before any member lookup below runs.
			m_analogScanIndexType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".UVScanIndex");
			// Access the methods so the runtime builds the metadata
			m_analogScanIndexType.GetMethods();

			// Access the properties so the runtime builds the metadata
			m_analogScanIndexType.GetProperties();

			// Every member is looked up by exact name and property type, so a renamed property or
			// a changed type in the external assembly yields null here rather than a wrong
			// binding.
			m_ctor = m_analogScanIndexType.GetConstructor(new Type[] {});
			m_numberOfChannels = m_analogScanIndexType.GetProperty( "NumberOfChannels", typeof(Int32));
			m_packetType = m_analogScanIndexType.GetProperty( "PacketType", typeof(Int32));
			m_startTime = m_analogScanIndexType.GetProperty( "StartTime", typeof(Double));
			m_tic = m_analogScanIndexType.GetProperty( "TIC", typeof(Double));
			
			// If there was a problem getting at least one of the methods - can't do the job
			if (m_ctor == null
					|| m_numberOfChannels == null
							|| m_packetType == null
									|| m_startTime == null
											|| m_tic == null)
			{
				// The exception carries empty type and exception arrays; only the message names
				// the assembly that lacked a member.
				throw new ReflectionTypeLoadException(new Type[0], new Exception[0],
					"Error loading all properties of AnalogScanIndex from " + asm.GetName());
			}
		}
		
		/// <summary>
		/// Loads the appropriate type from assembly loaded.
		/// </summary>
		/// <exception cref="ReflectionTypeLoadException">Thrown if the needed type (or parts of the
		/// type) is missing in the external assembly</exception>
		internal static void LoadType()
		{
			// The cached assembly is stored only after LoadType(asm) returns, so a failed load
			// leaves m_asm null and the next construction tries again.
			if (m_asm == null)
			{
				Assembly asm = AssemblyHelper.IoAssembly;
				LoadType(asm);
				m_asm = asm;
			}
		}
		
		#region IoAnalogScanIndex - creation/disposal
		private object m_analogScanIndex;  // needed to implement GetObject()
		
		/// <summary>
		/// Creates an instance of the C# projection of the assembly type
		/// "IoAnalogScanIndex" from the Brimerel.Device.IO.dll assembly and calls
		/// the AnalogScanIndex() constructor.
		/// </summary>
		/// <exception cref="ReflectionTypeLoadException">load of the type or any of its parts failed</exception>
		internal IoAnalogScanIndex()
		{
			// Type loading must finish before m_ctor is used; the first instance pays the
			// reflection cost, later ones reuse the static members.
			LoadType();
			if (DebugMsg.Collecting)
				DebugMsg.Msg(string.Format("Creating IoAnalogScanIndex()"));
			// The wrapped object is created with the parameterless constructor and is the only
			// state each instance owns.
			m_analogScanIndex = m_ctor.Invoke(null);

			// The packet type is fixed here for every analog scan index; the setter is private, so
			// callers can neither read nor change it afterwards.
			PacketType = 13;
		}
		#endregion IoAnalogScanIndex - creation/disposal

		#region IwAnalogScanIndex
		/// <summary>
		/// For internal use - to give access to wrapped (not C# projection) version of this type
		/// </summary>
		/// <returns>reference to the (non C#, but .NET) IoAnalogScanIndex projection of this object</returns>
		public object GetObject()
		{
			// Callers pass the returned object straight into reflection calls on the external
			// writer, which expects its own type rather than this projection.
			if (DebugMsg.Collecting)
				DebugMsg.Msg("IoAnalogScanIndex FOUNDATION ACCESS");
			return m_analogScanIndex;
		}

		/// <summary>
		/// Gets or sets the NumberOfChannels property value
		/// </summary>
		public int NumberOfChannels
		{
			get
			{
				// The unboxing cast assumes the external property returns Int32, which LoadType
				// enforced when it looked up the property.
				int val = (int) m_numberOfChannels.GetValue(m_analogScanIndex, null);
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.NumberOfChannels -> {0}", val));
				return val;
			}
			set
			{
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.NumberOfChannels = {0}", value));
				// The value is boxed and written through reflection; any exception thrown by the
				// external setter arrives wrapped in TargetInvocationException.
				m_numberOfChannels.SetValue(m_analogScanIndex, value, null);
			}
		}

		/// <summary>
		/// Gets or sets the PacketType property value
		/// </summary>
		private int PacketType
		{
			get
			{
				int val = (int) m_packetType.GetValue(m_analogScanIndex, null);
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.PacketType -> {0}", val));
				return val;
			}
			set
			{
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.PacketType = {0}", value));
				m_packetType.SetValue(m_analogScanIndex, value, null);
			}
		}

		/// <summary>
		/// Gets or sets the StartTime property value
		/// </summary>
		public double StartTime
		{
			get
			{
				// The unboxing cast relies on StartTime being Double, as LoadType required.
				double val = (double) m_startTime.GetValue(m_analogScanIndex, null);
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.StartTime -> {0}", val));
				return val;
			}
			set
			{
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.StartTime = {0}", value));
				m_startTime.SetValue(m_analogScanIndex, value, null);
			}
		}

		/// <summary>
		/// Gets or sets the TIC property value
		/// </summary>
		public double TIC
		{
			get
			{
				// The unboxing cast relies on TIC being Double, as LoadType required.
				double val = (double) m_tic.GetValue(m_analogScanIndex, null);
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.TIC -> {0}", val));
				return val;
			}
			set
			{
				if (DebugMsg.Collecting)
					DebugMsg.Msg(string.Format("IoAnalogScanIndex.TIC = {0}", value));
				m_tic.SetValue(m_analogScanIndex, value, null);
			}
		}

		#endregion IwAnalogScanIndex
	}
}
