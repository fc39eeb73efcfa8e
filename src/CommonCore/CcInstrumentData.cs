/*
 * Creates and edits an instance of the data assembly's InstrumentData class without a compile-time
 * reference to it. LoadType resolves the constructor and each property by name and type and checks
 * that the class implements the IInstrumentDataAccess interface resolved by CcIAnalogDeviceWriter.
 * It stores the handles in static fields. The constructor builds one target object, and each
 * property reads or writes that object through its PropertyInfo, logging when DebugMsg.Collecting
 * is on. GetObject hands the raw object to writer wrappers, for example
 * CcIAnalogDeviceWriter.WriteInstrumentInfo, which passes it on to the target writer.
 */
namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
	using System;
	using System.Reflection;
	using Brimerel.Prometheus.IoWrapper;

	internal class CcInstrumentData : IwInstrumentData
	{
		/// <summary>
		/// Set after the first successful default load. The parameterless LoadType checks only
		/// whether this is null, not which assembly was used.
		/// </summary>
		static Assembly m_asm       = null;
		static Type     m_instrumentDataType     = null;
		static ConstructorInfo m_ctor            = null;
		static PropertyInfo    m_name            = null;
		static PropertyInfo    m_model           = null;
		static PropertyInfo    m_serialNumber    = null;
		static PropertyInfo    m_softwareVersion = null;
		static PropertyInfo    m_hardwareVersion = null;
		static PropertyInfo    m_channelLabels   = null;
		static PropertyInfo    m_units           = null;
		static PropertyInfo    m_flags           = null;
		static PropertyInfo    m_axisLabelX      = null;
		static PropertyInfo    m_axisLabelY      = null;
		static PropertyInfo    m_isValid         = null;

		/// <summary>
		/// Raw InstrumentData object created by the constructor; every property below reads and
		/// writes it.
		/// </summary>
		object m_instrumentData = null;

		/// <summary>
		/// This overload keeps no per-assembly cache, so each call repeats every lookup and check.
		/// </summary>
		internal static void LoadType (Assembly data, Assembly writer, Assembly reader)
		{
			// Runs first because it sets Type_IInstrumentDataAccess, which the final check uses.
			CcIAnalogDeviceWriter.LoadType (data, writer, reader);

			m_instrumentDataType = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Business.InstrumentData");
			// The foreign DataUnits enum type, needed to match the Units property by its exact
			// type.
			Type t_dataUnits     = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Business.DataUnits");

			m_instrumentDataType.GetMethods ();
			m_instrumentDataType.GetProperties ();

			// An empty parameter list selects the public parameterless constructor, which is the
			// one the constructor below invokes.
			m_ctor            = m_instrumentDataType.GetConstructor (new Type[] { });
			// GetProperty with a return type matches name and property type together, so a
			// property whose type differs in the data assembly is not found and fails the load.
			m_name            = m_instrumentDataType.GetProperty ("Name",            typeof(string));
			m_model           = m_instrumentDataType.GetProperty ("Model",           typeof(string));
			m_serialNumber    = m_instrumentDataType.GetProperty ("SerialNumber",    typeof(string));
			m_softwareVersion = m_instrumentDataType.GetProperty ("SoftwareVersion", typeof(string));
			m_hardwareVersion = m_instrumentDataType.GetProperty ("HardwareVersion", typeof(string));
			m_channelLabels   = m_instrumentDataType.GetProperty ("ChannelLabels",   typeof(string[]));
			m_units           = m_instrumentDataType.GetProperty ("Units",           t_dataUnits);
			m_flags           = m_instrumentDataType.GetProperty ("Flags",           typeof(string));
			m_axisLabelX      = m_instrumentDataType.GetProperty ("AxisLabelX",      typeof(string));
			m_axisLabelY      = m_instrumentDataType.GetProperty ("AxisLabelY",      typeof(string));
			m_isValid         = m_instrumentDataType.GetProperty ("IsValid",         typeof(bool));

			// Any missing handle aborts with a ReflectionTypeLoadException that names the data
			// assembly.
			if ((m_ctor == null) ||
			    (m_name == null) ||
			    (m_model == null) ||
			    (m_serialNumber == null) ||
			    (m_softwareVersion == null) ||
			    (m_hardwareVersion == null) ||
			    (m_channelLabels == null) ||
			    (m_units == null) ||
			    (m_flags == null) ||
			    (m_axisLabelX == null) ||
			    (m_axisLabelY == null) ||
			    (m_isValid == null)
				) {
				throw new ReflectionTypeLoadException (new Type[] {}, new Exception[] {}, "Error loading all properties of InstrumentData from " + data.GetName ());
			}

			// The created object is later passed where IInstrumentDataAccess is expected, so the
			// class must implement it.
			if (!CcIAnalogDeviceWriter.Type_IInstrumentDataAccess.IsAssignableFrom (m_instrumentDataType))
				throw new ReflectionTypeLoadException (new Type[] {}, new Exception[] {}, m_instrumentDataType.FullName + " doesn't implement " + CcIAnalogDeviceWriter.Type_IInstrumentDataAccess.FullName);
		}

		internal static void LoadType ()
		{
			// Only the first construction loads; a load that throws leaves m_asm null and is
			// retried.
			if (m_asm == null) {
				Assembly asm = AssemblyHelper.NwDataAssembly;
				LoadType (asm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
				m_asm = asm;
			}
		}

		internal CcInstrumentData ()
		{
			LoadType ();
			if (DebugMsg.Collecting)
				DebugMsg.Msg ("Creating CcInstrumentData()");
			// Invoke with null arguments calls the parameterless constructor resolved in LoadType.
			m_instrumentData = m_ctor.Invoke (null);
		}

		public string Name {
			get {
				// Casting a null property value to string yields null, which is returned as is.
				string result = (string) m_name.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) 
					DebugMsg.Msg (string.Format ("CcInstrumentData.Name -> {0}",result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.Name = {0}",value));
				m_name.SetValue (m_instrumentData, value, null);
			}
		}
        
		public string Model {
			get {
				string result = (string) m_model.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) 
					DebugMsg.Msg (string.Format ("CcInstrumentData.Model -> {0}",result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.Model = {0}",value));
				m_model.SetValue (m_instrumentData, value, null);
			}
		}
        
		public string SerialNumber {
			get {
				string result = (string) m_serialNumber.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) 
					DebugMsg.Msg (string.Format ("CcInstrumentData.SerialNumber -> {0}",result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.SerialNumber = {0}",value));
				m_serialNumber.SetValue (m_instrumentData, value, null);
			}
		}
        
		public string SoftwareVersion {
			get {
				string result = (string) m_softwareVersion.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) 
					DebugMsg.Msg (string.Format ("CcInstrumentData.SoftwareVersion -> {0}",result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.SoftwareVersion = {0}",value));
				m_softwareVersion.SetValue (m_instrumentData, value, null);
			}
		}
        
		public string HardwareVersion {
			get {
				string result = (string) m_hardwareVersion.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) 
					DebugMsg.Msg (string.Format ("CcInstrumentData.HardwareVersion -> {0}",result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.HardwareVersion = {0}",value));
				m_hardwareVersion.SetValue (m_instrumentData, value, null);
			}
		}
        
		public string[] ChannelLabels {
			get {
				// A null array is returned unchanged. The log joins labels with commas, so two
				// labels A and B appear as {A,B}.
				string[] result = (string[]) m_channelLabels.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) {
					if (result == null)
						DebugMsg.Msg ("CcInstrumentData.ChannelLabels -> null");
					else
						DebugMsg.Msg (string.Format ("CcInstrumentData.ChannelLabels -> {0}","{" + string.Join(",",result) + "}"));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					if (value == null)
						DebugMsg.Msg ("CcInstrumentData.ChannelLabels = null");
					else
						DebugMsg.Msg (string.Format ("CcInstrumentData.ChannelLabels = {0}","{" + string.Join(",",value) + "}"));
				}
				m_channelLabels.SetValue (m_instrumentData, value, null);
			}
		}
        
		public DataUnits Units {
			get {
				// The foreign enum value is unboxed as int, which requires that enum's underlying
				// type to be int, and is then cast to the local DataUnits. Both enums must agree
				// by number.
				DataUnits result = (DataUnits) (int) m_units.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) 
					DebugMsg.Msg (string.Format ("CcInstrumentData.Units -> {0}",result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.Units = {0}",value));
				// The value is passed as a plain int, so the setter receives the number rather
				// than the local enum type.
				m_units.SetValue (m_instrumentData, (int)value, null);
			}
		}
        
		public string Flags {
			get {
				string result = (string) m_flags.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting) 
					DebugMsg.Msg (string.Format ("CcInstrumentData.Flags -> {0}",result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.Flags = {0}",value));
				m_flags.SetValue (m_instrumentData, value, null);
			}
		}

		public string AxisLabelX {
			get {
				string result = (string) m_axisLabelX.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.AxisLabelX -> {0}", result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.AxisLabelX = {0}", value));
				m_axisLabelX.SetValue (m_instrumentData, value, null);
			}
		}

		public string AxisLabelY {
			get {
				string result = (string)m_axisLabelY.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.AxisLabelY -> {0}", result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.AxisLabelY = {0}", value));
				m_axisLabelY.SetValue (m_instrumentData, value, null);
			}
		}

		public bool IsValid {
			get {
				// The property was resolved with type bool, so the boxed value is never null and
				// unboxes directly.
				bool result = (bool) m_isValid.GetValue (m_instrumentData, null);
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.IsValid -> {0}", result));
				return result;
			}
			set {
				if (DebugMsg.Collecting)
					DebugMsg.Msg (string.Format ("CcInstrumentData.IsValid = {0}", value));
				m_isValid.SetValue (m_instrumentData, value, null);
			}
		}

		/// <summary>
		/// Returns the live object rather than a copy, so later property sets are seen by anyone
		/// holding it.
		/// </summary>
		public Object GetObject ()
		{
			if (DebugMsg.Collecting)
				DebugMsg.Msg ("CcInstrumentData content ACCESS");
			return m_instrumentData;
		}
	}
}
