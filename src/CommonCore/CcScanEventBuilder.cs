/*
 * Wraps a scan event builder from a data assembly that is loaded at run time. Every member of that
 * builder is reached by reflection, so the rest of the program can build scan events through
 * IwScanEventBuilder without a compile-time reference to that assembly. A static LoadType step
 * first resolves the builder type and its enum and helper types. It then resolves a constructor,
 * property and method handle for each member, and throws ReflectionTypeLoadException unless all of
 * them are found. The handles are static and shared by every instance, while each instance creates
 * and keeps its own builder object. Most properties and Add methods forward to that object,
 * converting enums by integer value and unwrapping Iw wrapper arguments through GetObject, and
 * GetObject hands the builder back out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    /// <summary>
    /// Each instance holds one reflected builder object, but all reflection handles are static.
    /// LoadType must therefore succeed before any member is used, and the constructor ensures this
    /// by calling it before anything else.
    /// </summary>
    internal class CcScanEventBuilder : IwScanEventBuilder
	{
		#region Properties and Fields
		
		/// <summary>
		/// m_asm records the assembly that the parameterless LoadType loaded from, and stops that
		/// overload from running again. m_cache records the data assembly of the last fully
		/// successful three-argument load, so a repeat call with the same assembly returns at once.
		/// </summary>
		private static Assembly m_asm, m_cache;
		/// <summary>
		/// The builder type found in the data assembly; every constructor, property and method
		/// handle below is looked up on it.
		/// </summary>
		private static Type m_scanEventBuilderType;
		/// <summary>
		/// The loaded Range type, kept after loading so that AddMassRanges can create an array with
		/// exactly this element type. It is internal, so other code in the same assembly can read
		/// it.
		/// </summary>
		internal static Type Type_Range { get; set; }
		/// <summary>
		/// The loaded MsStage type, kept for the same reason as Type_Range so that AddMsStages can
		/// build a typed array.
		/// </summary>
		internal static Type Type_MsStage { get; set; }

		/// <summary>
		/// The public parameterless constructor of the builder type; it is invoked once per wrapper
		/// instance.
		/// </summary>
		private static ConstructorInfo m_ctor;
		/// <summary>
		/// Property handles, each matched by name and by return type. Because of that match, the
		/// unboxing casts in the getters below agree with what GetValue actually returns.
		/// </summary>
		private static PropertyInfo m_accurateMass, m_compensationVoltage, m_compensationVoltType, m_corona, m_dependent, m_detector, m_detectorValue, m_electronCaptureDissociation, m_electronCaptureDissociationValue, m_electronTransferDissociation, m_electronTransferDissociationValue, m_enhanced, m_fieldFreeRegion, m_higherEnergyCiD, m_higherEnergyCiDValue, m_ionizationMode, m_isCustom, m_isValid, m_lock, m_massAnalyzer, m_massRangeCount, m_mSOrder, m_multiNotch, m_multiplePhotonDissociation, m_multiplePhotonDissociationValue, m_multiplex, m_multiStateActivation, m_name, m_paramA, m_paramB, m_paramF, m_paramR, m_paramV, m_photoIonization, m_polarity, m_pulsedQDissociation, m_pulsedQDissociationValue, m_scanData, m_scanMode, m_scanTypeIndex, m_sectorScan, m_sourceFragmentation, m_sourceFragmentationType, m_supplementalActivation, m_turboScan, m_ultra, m_wideband;

		/// <summary>
		/// Method handles, each matched by name and by exact parameter types. The plural Add forms
		/// take IEnumerable of the same element type as their singular forms.
		/// </summary>
		private static MethodInfo m_addCompensationVoltageValue, m_addMassCalibrator, m_addMassCalibrators, m_getMassCalibrator, m_addMassRange, m_addMassRanges, m_addMsStage, m_addMsStages, m_addSourceFragmentationMassRange, m_addSourceFragmentationValue;

		/// <summary>
		/// The builder instance this wrapper forwards to. It is created in the constructor and
		/// never replaced afterwards.
		/// </summary>
		private object m_scanEventBuilder;
		
		#endregion

		#region loadType
		
		/// <summary>
		/// Resolves the builder type and every member handle from data, after first loading the
		/// device writer types from the same three assemblies. It returns at once when data is the
		/// assembly of the last complete load. It throws ReflectionTypeLoadException when any
		/// handle is missing, or when the builder does not implement the loaded IScanEvent
		/// interface.
		/// </summary>
		internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
		{
			// Skips the whole lookup when this same assembly already passed every check on an
			// earlier call.
			if (data == m_cache) { return; }
			// The cache is cleared before the lookups begin. If anything below throws, the cache
			// no longer claims a good load, and the next call with any assembly tries again.
			m_cache = null;

			// This must run first, because the interface check at the end reads
			// CcIMassSpecDeviceWriter.Type_IScanEvent, which this call sets.
			CcIMassSpecDeviceWriter.LoadType(data, writer, reader);

			// Each type is named by the NwDataName prefix plus a fixed suffix. The local enum
			// types found here serve only as return types that pin the property lookups below.
			m_scanEventBuilderType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.ScanEventBuilder");
			Type Type_CompensationVoltageType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.CompensationVoltageType");
			Type Type_DetectorType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.DetectorType");
			AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.EnergyType");
			Type Type_EventAccurateMass = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.EventAccurateMass");
			Type Type_FieldFreeRegionType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.FieldFreeRegionType");
			Type Type_IonizationModeType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.IonizationModeType");
			Type Type_MassAnalyzerType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.MassAnalyzerType");
			Type Type_MSOrderType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.MSOrderType");
			// Stored in a static property, unlike the enum types, because the array-building Add
			// methods still need it after loading ends.
			Type_MsStage = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.MsStage");
			Type Type_PolarityType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.PolarityType");
			Type Type_ScanDataType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.ScanDataType");
			Type Type_ScanModeType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.ScanModeType");
			Type Type_SectorScanType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.SectorScanType");
			Type Type_SourceFragmentationValueType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.SourceFragmentationValueType");
			// Also stored statically, for AddMassRanges and for the element type of the
			// IEnumerable parameter lookups further down.
			Type_Range = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.Range");
			Type Type_TriState = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.TriState");

			m_scanEventBuilderType.GetMethods();
			m_scanEventBuilderType.GetProperties();
			// An empty Type array selects the parameterless constructor. If there is none the
			// result is null, and the check below turns that into an exception.
			m_ctor = m_scanEventBuilderType.GetConstructor(new Type[0]);
			// Each GetProperty call names the expected return type. A property with the right name
			// but a different type therefore also yields null and fails the load.
			m_accurateMass = m_scanEventBuilderType.GetProperty("AccurateMass", Type_EventAccurateMass);
			m_compensationVoltage = m_scanEventBuilderType.GetProperty("CompensationVoltage", Type_TriState);
			m_compensationVoltType = m_scanEventBuilderType.GetProperty("CompensationVoltType", Type_CompensationVoltageType);
			m_corona = m_scanEventBuilderType.GetProperty("Corona", Type_TriState);
			m_dependent = m_scanEventBuilderType.GetProperty("Dependent", Type_TriState);
			m_detector = m_scanEventBuilderType.GetProperty("Detector", Type_DetectorType);
			// Plain value properties are matched against the shared CLR types double, bool, int,
			// long and string, so those values cross without conversion.
			m_detectorValue = m_scanEventBuilderType.GetProperty("DetectorValue", typeof(double));
			m_electronCaptureDissociation = m_scanEventBuilderType.GetProperty("ElectronCaptureDissociation", Type_TriState);
			m_electronCaptureDissociationValue = m_scanEventBuilderType.GetProperty("ElectronCaptureDissociationValue", typeof(double));
			m_electronTransferDissociation = m_scanEventBuilderType.GetProperty("ElectronTransferDissociation", Type_TriState);
			m_electronTransferDissociationValue = m_scanEventBuilderType.GetProperty("ElectronTransferDissociationValue", typeof(double));
			m_enhanced = m_scanEventBuilderType.GetProperty("Enhanced", Type_TriState);
			m_fieldFreeRegion = m_scanEventBuilderType.GetProperty("FieldFreeRegion", Type_FieldFreeRegionType);
			m_higherEnergyCiD = m_scanEventBuilderType.GetProperty("HigherEnergyCiD", Type_TriState);
			m_higherEnergyCiDValue = m_scanEventBuilderType.GetProperty("HigherEnergyCiDValue", typeof(double));
			m_ionizationMode = m_scanEventBuilderType.GetProperty("IonizationMode", Type_IonizationModeType);
			m_isCustom = m_scanEventBuilderType.GetProperty("IsCustom", typeof(bool));
			m_isValid = m_scanEventBuilderType.GetProperty("IsValid", typeof(bool));
			m_lock = m_scanEventBuilderType.GetProperty("Lock", Type_TriState);
			m_massAnalyzer = m_scanEventBuilderType.GetProperty("MassAnalyzer", Type_MassAnalyzerType);
			m_massRangeCount = m_scanEventBuilderType.GetProperty("MassRangeCount", typeof(int));
			m_mSOrder = m_scanEventBuilderType.GetProperty("MSOrder", Type_MSOrderType);
			m_multiNotch = m_scanEventBuilderType.GetProperty("MultiNotch", Type_TriState);
			m_multiplePhotonDissociation = m_scanEventBuilderType.GetProperty("MultiplePhotonDissociation", Type_TriState);
			m_multiplePhotonDissociationValue = m_scanEventBuilderType.GetProperty("MultiplePhotonDissociationValue", typeof(double));
			m_multiplex = m_scanEventBuilderType.GetProperty("Multiplex", Type_TriState);
			m_multiStateActivation = m_scanEventBuilderType.GetProperty("MultiStateActivation", Type_TriState);
			m_name = m_scanEventBuilderType.GetProperty("Name", typeof(string));
			m_paramA = m_scanEventBuilderType.GetProperty("ParamA", Type_TriState);
			m_paramB = m_scanEventBuilderType.GetProperty("ParamB", Type_TriState);
			m_paramF = m_scanEventBuilderType.GetProperty("ParamF", Type_TriState);
			m_paramR = m_scanEventBuilderType.GetProperty("ParamR", Type_TriState);
			m_paramV = m_scanEventBuilderType.GetProperty("ParamV", Type_TriState);
			m_photoIonization = m_scanEventBuilderType.GetProperty("PhotoIonization", Type_TriState);
			m_polarity = m_scanEventBuilderType.GetProperty("Polarity", Type_PolarityType);
			m_pulsedQDissociation = m_scanEventBuilderType.GetProperty("PulsedQDissociation", Type_TriState);
			m_pulsedQDissociationValue = m_scanEventBuilderType.GetProperty("PulsedQDissociationValue", typeof(double));
			m_scanData = m_scanEventBuilderType.GetProperty("ScanData", Type_ScanDataType);
			m_scanMode = m_scanEventBuilderType.GetProperty("ScanMode", Type_ScanModeType);
			m_scanTypeIndex = m_scanEventBuilderType.GetProperty("ScanTypeIndex", typeof(long));
			m_sectorScan = m_scanEventBuilderType.GetProperty("SectorScan", Type_SectorScanType);
			m_sourceFragmentation = m_scanEventBuilderType.GetProperty("SourceFragmentation", Type_TriState);
			m_sourceFragmentationType = m_scanEventBuilderType.GetProperty("SourceFragmentationType", Type_SourceFragmentationValueType);
			m_supplementalActivation = m_scanEventBuilderType.GetProperty("SupplementalActivation", Type_TriState);
			m_turboScan = m_scanEventBuilderType.GetProperty("TurboScan", Type_TriState);
			m_ultra = m_scanEventBuilderType.GetProperty("Ultra", Type_TriState);
			m_wideband = m_scanEventBuilderType.GetProperty("Wideband", Type_TriState);
			// GetMethod with an exact parameter list picks one overload; when no overload matches
			// it returns null rather than throwing.
			m_addCompensationVoltageValue = m_scanEventBuilderType.GetMethod("AddCompensationVoltageValue", new Type[] { typeof(double) });
			m_addMassCalibrator = m_scanEventBuilderType.GetMethod("AddMassCalibrator", new Type[] { typeof(double) });
			// Closes IEnumerable<> over double to form IEnumerable<double>, the parameter type the
			// plural calibrator overload must have.
			m_addMassCalibrators = m_scanEventBuilderType.GetMethod("AddMassCalibrators", new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { typeof(double) }) });
			m_getMassCalibrator = m_scanEventBuilderType.GetMethod("GetMassCalibrator", new Type[] { typeof(int) });
			m_addMassRange = m_scanEventBuilderType.GetMethod("AddMassRange", new Type[] { Type_Range });
			// The generic is closed over the loaded Range type. The method found must take
			// IEnumerable of that type, which a Range array built in AddMassRanges satisfies.
			m_addMassRanges = m_scanEventBuilderType.GetMethod("AddMassRanges", new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { Type_Range }) });
			m_addMsStage = m_scanEventBuilderType.GetMethod("AddMsStage", new Type[] { Type_MsStage });
			// The same closing step over the loaded MsStage type, matching the array that
			// AddMsStages builds.
			m_addMsStages = m_scanEventBuilderType.GetMethod("AddMsStages", new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { Type_MsStage }) });
			m_addSourceFragmentationMassRange = m_scanEventBuilderType.GetMethod("AddSourceFragmentationMassRange", new Type[] { Type_Range });
			m_addSourceFragmentationValue = m_scanEventBuilderType.GetMethod("AddSourceFragmentationValue", new Type[] { typeof(double) });

			// A single missing constructor, property or method fails the whole load. The fields
			// stay as assigned, but m_cache stays null, so a later call repeats every lookup.
			if ((m_ctor == null) || (m_accurateMass == null) || (m_compensationVoltage == null) || (m_compensationVoltType == null) || (m_corona == null) || (m_dependent == null) || (m_detector == null) || (m_detectorValue == null) || (m_electronCaptureDissociation == null) || (m_electronCaptureDissociationValue == null) || (m_electronTransferDissociation == null) || (m_electronTransferDissociationValue == null) || (m_enhanced == null) || (m_fieldFreeRegion == null) || (m_higherEnergyCiD == null) || (m_higherEnergyCiDValue == null) || (m_ionizationMode == null) || (m_isCustom == null) || (m_isValid == null) || (m_lock == null) || (m_massAnalyzer == null) || (m_massRangeCount == null) || (m_mSOrder == null) || (m_multiNotch == null) || (m_multiplePhotonDissociation == null) || (m_multiplePhotonDissociationValue == null) || (m_multiplex == null) || (m_multiStateActivation == null) || (m_name == null) || (m_paramA == null) || (m_paramB == null) || (m_paramF == null) || (m_paramR == null) || (m_paramV == null) || (m_photoIonization == null) || (m_polarity == null) || (m_pulsedQDissociation == null) || (m_pulsedQDissociationValue == null) || (m_scanData == null) || (m_scanMode == null) || (m_scanTypeIndex == null) || (m_sectorScan == null) || (m_sourceFragmentation == null) || (m_sourceFragmentationType == null) || (m_supplementalActivation == null) || (m_turboScan == null) || (m_ultra == null) || (m_wideband == null) || (m_addCompensationVoltageValue == null) || (m_addMassCalibrator == null) || (m_addMassCalibrators == null) || (m_getMassCalibrator == null) || (m_addMassRange == null) || (m_addMassRanges == null) || (m_addMsStage == null) || (m_addMsStages == null) || (m_addSourceFragmentationMassRange == null) || (m_addSourceFragmentationValue == null))
			{
				// The message names the data assembly. The empty arrays mean that no individual
				// types or loader exceptions are reported with it.
				throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of ScanEventBuilder from " + data.GetName());
			}
			
			// Checked only after all handles are found. A type that has every member but is not
			// assignable to the loaded IScanEvent interface still fails the load.
			if (!CcIMassSpecDeviceWriter.Type_IScanEvent.IsAssignableFrom(m_scanEventBuilderType)) { throw new ReflectionTypeLoadException(new Type[0], new Exception[0], m_scanEventBuilderType.FullName + " doesn't implement " + CcIMassSpecDeviceWriter.Type_IScanEvent.FullName); }

			// Set last, so it records only a load that passed every check above.
			m_cache = data;
		}

        /// <summary>
        /// Loads from the default data, writer and reader assemblies supplied by AssemblyHelper.
        /// Once a call succeeds, it does not load again for the life of the process.
        /// </summary>
        internal static void LoadType()
        {
			// Once m_asm is set, later calls return at once, even if the three-argument overload
			// has since been called with another assembly.
			if (m_asm == null)
			{
				Assembly data = AssemblyHelper.NwDataAssembly;
				LoadType(data, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
				// Set only after the load returns without throwing. A failed load leaves m_asm
				// null, so the next construction retries it.
				m_asm = data;
			}
        }

		#endregion
		
		#region Basic Constructor

		/// <summary>
		/// Makes sure the reflection handles exist, then builds a new builder object through the
		/// stored constructor. Any exception from LoadType propagates, so no instance ever exists
		/// without a builder.
		/// </summary>
		internal CcScanEventBuilder()
		{
			LoadType();
			if (DebugMsg.Collecting) { DebugMsg.Msg("Creating CcScanEventBuilder()"); }
			// Passing null arguments suits the parameterless constructor selected in LoadType.
			m_scanEventBuilder = m_ctor.Invoke(null);
		}

		#endregion

		#region Implementing IScanEvent
		
		/// <summary>
		/// Enum properties convert by number. The getter unboxes the loaded enum value as int and
		/// casts it to the local enum, and the setter passes the local value as int. Both enums
		/// must therefore have int as their underlying type and give matching members the same
		/// numbers.
		/// </summary>
		public EventAccurateMass AccurateMass
		{
			get
			{
				// Example: if the builder reports the member whose value is 1, the wrapper returns
				// the local EventAccurateMass member numbered 1, whatever that member is called.
				EventAccurateMass value = (EventAccurateMass)(int)m_accurateMass.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.AccurateMass -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.AccurateMass = {0}", value)); }
				m_accurateMass.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// TriState properties follow the same numeric mapping as AccurateMass; each getter and
		/// setter touches only its own builder property.
		/// </summary>
		public TriState CompensationVoltage
		{
			get
			{
				TriState value = (TriState)(int)m_compensationVoltage.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.CompensationVoltage -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.CompensationVoltage = {0}", value)); }
				m_compensationVoltage.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// The local CompensationVoltageType and the loaded enum are matched by number, like the
		/// other enum properties.
		/// </summary>
		public CompensationVoltageType CompensationVoltType
		{
			get
			{
				CompensationVoltageType value = (CompensationVoltageType)(int)m_compensationVoltType.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.CompensationVoltType -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.CompensationVoltType = {0}", value)); }
				m_compensationVoltType.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState Corona
		{
			get
			{
				TriState value = (TriState)(int)m_corona.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Corona -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Corona = {0}", value)); }
				m_corona.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState Dependent
		{
			get
			{
				TriState value = (TriState)(int)m_dependent.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Dependent -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Dependent = {0}", value)); }
				m_dependent.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public DetectorType Detector
		{
			get
			{
				DetectorType value = (DetectorType)(int)m_detector.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Detector -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Detector = {0}", value)); }
				m_detector.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// Double properties need no conversion: the value is unboxed straight from GetValue and
		/// boxed as it is into SetValue.
		/// </summary>
		public double DetectorValue
		{
			get
			{
				double value = (double)m_detectorValue.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.DetectorValue -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.DetectorValue = {0}", value)); }
				m_detectorValue.SetValue(m_scanEventBuilder, value, null);
			}
		}

		public TriState ElectronCaptureDissociation
		{
			get
			{
				TriState value = (TriState)(int)m_electronCaptureDissociation.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronCaptureDissociation -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronCaptureDissociation = {0}", value)); }
				m_electronCaptureDissociation.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// The value half of a TriState plus double pair. It is read and written independently of
		/// ElectronCaptureDissociation, and no link between the two is enforced here.
		/// </summary>
		public double ElectronCaptureDissociationValue
		{
			get
			{
				double value = (double)m_electronCaptureDissociationValue.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronCaptureDissociationValue -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronCaptureDissociationValue = {0}", value)); }
				m_electronCaptureDissociationValue.SetValue(m_scanEventBuilder, value, null);
			}
		}

		public TriState ElectronTransferDissociation
		{
			get
			{
				TriState value = (TriState)(int)m_electronTransferDissociation.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronTransferDissociation -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronTransferDissociation = {0}", value)); }
				m_electronTransferDissociation.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public double ElectronTransferDissociationValue
		{
			get
			{
				double value = (double)m_electronTransferDissociationValue.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronTransferDissociationValue -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ElectronTransferDissociationValue = {0}", value)); }
				m_electronTransferDissociationValue.SetValue(m_scanEventBuilder, value, null);
			}
		}

		public TriState Enhanced
		{
			get
			{
				TriState value = (TriState)(int)m_enhanced.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Enhanced -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Enhanced = {0}", value)); }
				m_enhanced.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public FieldFreeRegionType FieldFreeRegion
		{
			get
			{
				FieldFreeRegionType value = (FieldFreeRegionType)(int)m_fieldFreeRegion.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.FieldFreeRegion -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.FieldFreeRegion = {0}", value)); }
				m_fieldFreeRegion.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState HigherEnergyCiD
		{
			get
			{
				TriState value = (TriState)(int)m_higherEnergyCiD.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.HigherEnergyCiD -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.HigherEnergyCiD = {0}", value)); }
				m_higherEnergyCiD.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public double HigherEnergyCiDValue
		{
			get
			{
				double value = (double)m_higherEnergyCiDValue.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.HigherEnergyCiDValue -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.HigherEnergyCiDValue = {0}", value)); }
				m_higherEnergyCiDValue.SetValue(m_scanEventBuilder, value, null);
			}
		}

		/// <summary>
		/// Uses the same int mapping as AccurateMass, with its own pair of enums.
		/// </summary>
		public IonizationModeType IonizationMode
		{
			get
			{
				IonizationModeType value = (IonizationModeType)(int)m_ionizationMode.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.IonizationMode -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.IonizationMode = {0}", value)); }
				m_ionizationMode.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// bool is shared with the loaded library, so the value crosses unchanged in both
		/// directions.
		/// </summary>
		public bool IsCustom
		{
			get
			{
				bool value = (bool)m_isCustom.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.IsCustom -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.IsCustom = {0}", value)); }
				m_isCustom.SetValue(m_scanEventBuilder, value, null);
			}
		}
		
		/// <summary>
		/// The getter reads the builder, but the setter only logs and drops the value, so whatever
		/// is read back comes from the builder alone.
		/// </summary>
		public bool IsValid
		{
			get
			{
				bool value = (bool)m_isValid.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.IsValid -> {0}", value)); }
				return value;
			}
			// Assigning a value neither throws nor changes anything.
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg("CcScanEventBuilder.IsValid set request IGNORED"); }
			}
		}

		public TriState Lock
		{
			get
			{
				TriState value = (TriState)(int)m_lock.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Lock -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Lock = {0}", value)); }
				m_lock.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public MassAnalyzerType MassAnalyzer
		{
			get
			{
				MassAnalyzerType value = (MassAnalyzerType)(int)m_massAnalyzer.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MassAnalyzer -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MassAnalyzer = {0}", value)); }
				m_massAnalyzer.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// The count can only be read through this wrapper; its value comes straight from the
		/// builder.
		/// </summary>
		public int MassRangeCount
		{
			get
			{
				int value = (int)m_massRangeCount.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MassRangeCount -> {0}", value)); }
				return value;
			}
			set
			{
				// Unlike IsValid, which ignores an assignment, assigning this property throws
				// NotSupportedException.
				throw new NotSupportedException("No set accessor for MassRangeCount is available.");
			}
		}

		public MSOrderType MSOrder
		{
			get
			{
				MSOrderType value = (MSOrderType)(int)m_mSOrder.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MSOrder -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MSOrder = {0}", value)); }
				m_mSOrder.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState MultiNotch
		{
			get
			{
				TriState value = (TriState)(int)m_multiNotch.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiNotch -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiNotch = {0}", value)); }
				m_multiNotch.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState MultiplePhotonDissociation
		{
			get
			{
				TriState value = (TriState)(int)m_multiplePhotonDissociation.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiplePhotonDissociation -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiplePhotonDissociation = {0}", value)); }
				m_multiplePhotonDissociation.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public double MultiplePhotonDissociationValue
		{
			get
			{
				double value = (double)m_multiplePhotonDissociationValue.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiplePhotonDissociationValue -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiplePhotonDissociationValue = {0}", value)); }
				m_multiplePhotonDissociationValue.SetValue(m_scanEventBuilder, value, null);
			}
		}

		public TriState Multiplex
		{
			get
			{
				TriState value = (TriState)(int)m_multiplex.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Multiplex -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Multiplex = {0}", value)); }
				m_multiplex.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState MultiStateActivation
		{
			get
			{
				TriState value = (TriState)(int)m_multiStateActivation.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiStateActivation -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.MultiStateActivation = {0}", value)); }
				m_multiStateActivation.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// A string is passed through unchanged in both directions, including null.
		/// </summary>
		public string Name
		{
			get
			{
				string value = (string)m_name.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Name -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Name = {0}", value)); }
				m_name.SetValue(m_scanEventBuilder, value, null);
			}
		}

		/// <summary>
		/// ParamA, ParamB, ParamF, ParamR and ParamV map to builder properties of the same names,
		/// each using the TriState numeric mapping.
		/// </summary>
		public TriState ParamA
		{
			get
			{
				TriState value = (TriState)(int)m_paramA.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamA -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamA = {0}", value)); }
				m_paramA.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState ParamB
		{
			get
			{
				TriState value = (TriState)(int)m_paramB.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamB -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamB = {0}", value)); }
				m_paramB.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState ParamF
		{
			get
			{
				TriState value = (TriState)(int)m_paramF.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamF -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamF = {0}", value)); }
				m_paramF.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState ParamR
		{
			get
			{
				TriState value = (TriState)(int)m_paramR.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamR -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamR = {0}", value)); }
				m_paramR.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState ParamV
		{
			get
			{
				TriState value = (TriState)(int)m_paramV.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamV -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ParamV = {0}", value)); }
				m_paramV.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState PhotoIonization
		{
			get
			{
				TriState value = (TriState)(int)m_photoIonization.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.PhotoIonization -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.PhotoIonization = {0}", value)); }
				m_photoIonization.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// The PolarityType pair is matched by integer value like the other enums, so the two sets
		/// of members must share numbers.
		/// </summary>
		public PolarityType Polarity
		{
			get
			{
				PolarityType value = (PolarityType)(int)m_polarity.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Polarity -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Polarity = {0}", value)); }
				m_polarity.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState PulsedQDissociation
		{
			get
			{
				TriState value = (TriState)(int)m_pulsedQDissociation.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.PulsedQDissociation -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.PulsedQDissociation = {0}", value)); }
				m_pulsedQDissociation.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public double PulsedQDissociationValue
		{
			get
			{
				double value = (double)m_pulsedQDissociationValue.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.PulsedQDissociationValue -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.PulsedQDissociationValue = {0}", value)); }
				m_pulsedQDissociationValue.SetValue(m_scanEventBuilder, value, null);
			}
		}

		public ScanDataType ScanData
		{
			get
			{
				ScanDataType value = (ScanDataType)(int)m_scanData.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ScanData -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ScanData = {0}", value)); }
				m_scanData.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public ScanModeType ScanMode
		{
			get
			{
				ScanModeType value = (ScanModeType)(int)m_scanMode.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ScanMode -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ScanMode = {0}", value)); }
				m_scanMode.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// The unbox to long matches the long return type required in LoadType; any other integer
		/// type would make this cast throw.
		/// </summary>
		public long ScanTypeIndex
		{
			get
			{
				long value = (long)m_scanTypeIndex.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ScanTypeIndex -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.ScanTypeIndex = {0}", value)); }
				m_scanTypeIndex.SetValue(m_scanEventBuilder, value, null);
			}
		}

		public SectorScanType SectorScan
		{
			get
			{
				SectorScanType value = (SectorScanType)(int)m_sectorScan.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SectorScan -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SectorScan = {0}", value)); }
				m_sectorScan.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState SourceFragmentation
		{
			get
			{
				TriState value = (TriState)(int)m_sourceFragmentation.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SourceFragmentation -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SourceFragmentation = {0}", value)); }
				m_sourceFragmentation.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		/// <summary>
		/// Uses its own enum pair, mapped by number, separate from the SourceFragmentation flag.
		/// </summary>
		public SourceFragmentationValueType SourceFragmentationType
		{
			get
			{
				SourceFragmentationValueType value = (SourceFragmentationValueType)(int)m_sourceFragmentationType.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SourceFragmentationType -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SourceFragmentationType = {0}", value)); }
				m_sourceFragmentationType.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState SupplementalActivation
		{
			get
			{
				TriState value = (TriState)(int)m_supplementalActivation.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SupplementalActivation -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.SupplementalActivation = {0}", value)); }
				m_supplementalActivation.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState TurboScan
		{
			get
			{
				TriState value = (TriState)(int)m_turboScan.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.TurboScan -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.TurboScan = {0}", value)); }
				m_turboScan.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState Ultra
		{
			get
			{
				TriState value = (TriState)(int)m_ultra.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Ultra -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Ultra = {0}", value)); }
				m_ultra.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}

		public TriState Wideband
		{
			get
			{
				TriState value = (TriState)(int)m_wideband.GetValue(m_scanEventBuilder, null);
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Wideband -> {0}", value)); }
				return value;
			}
			set
			{
				if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcScanEventBuilder.Wideband = {0}", value)); }
				m_wideband.SetValue(m_scanEventBuilder, (int)value, null);
			}
		}
		
		#endregion

		#region On IScanEventBuilder
		
		/// <summary>
		/// Forwards the value to the builder and logs afterwards. An exception from the builder
		/// therefore skips the log, and reaches the caller wrapped in TargetInvocationException by
		/// MethodInfo.Invoke.
		/// </summary>
		public void AddCompensationVoltageValue(double value)
		{
			m_addCompensationVoltageValue.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcIRawFileWriter.AddCompensationVoltageValue({0})", value)); }
		}

		/// <summary>
		/// Boxes the double as the single argument of the reflected call.
		/// </summary>
		public void AddMassCalibrator(double value)
		{
			m_addMassCalibrator.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcIRawFileWriter.AddMassCalibrator({0})", value)); }
		}

		/// <summary>
		/// The sequence is handed over as given, without copying, because IEnumerable&lt;double&gt;
		/// already matches the reflected parameter type. The builder receives the caller's own
		/// sequence object.
		/// </summary>
		public void AddMassCalibrators(IEnumerable<double> value)
		{
			m_addMassCalibrators.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg("CcIRawFileWriter.AddMassCalibrators(...)"); }
		}

		/// <summary>
		/// Returns the calibrator at index as reported by the builder. The index is not checked
		/// here, so any rejection comes from the builder inside a TargetInvocationException.
		/// </summary>
		public double GetMassCalibrator(int index)
		{
			double returned = (double)m_getMassCalibrator.Invoke(m_scanEventBuilder, new object[] { index });
			if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("IoScanEvent.GetMassCalibrator({0}) -> {1}", index, returned)); }
			return returned;
		}

		/// <summary>
		/// Unwraps the IwRange to its loaded Range object through GetObject before passing it on. A
		/// null range throws NullReferenceException here, before the builder is reached.
		/// </summary>
		public void AddMassRange(IwRange range)
		{
			object value = range.GetObject();
			m_addMassRange.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcIRawFileWriter.AddMassRange({0})", value)); }
		}

		/// <summary>
		/// Turns a sequence of wrappers into an array of the loaded Range type, because the
		/// reflected method takes IEnumerable of that type and a sequence of wrappers would not
		/// fit. A null sequence is passed on as null, and an empty one becomes a zero-length array.
		/// </summary>
		public void AddMassRanges(IEnumerable<IwRange> ranges)
		{
			List<IwRange> list = null;
			if (ranges != null)
			{
				// Copying into a list enumerates the input once and gives the count needed to size
				// the array.
				list = new List<IwRange>(ranges);
			}
			Array value = null;
			if (list != null)
			{
				// Example: three wrappers give a Range array of length 3, where slot i holds the
				// object behind list[i], in input order.
				value = Array.CreateInstance(Type_Range, list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					// Array.SetValue checks each element against the element type, so GetObject
					// must return an instance of the loaded Range. A null wrapper in the sequence
					// throws here.
					value.SetValue(list[i].GetObject(), i);
				}
			}
			m_addMassRanges.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg("CcIRawFileWriter.AddMassRanges(...)"); }
		}

		/// <summary>
		/// The same unwrapping as AddMassRange, applied to one IwMsStage.
		/// </summary>
		public void AddMsStage(IwMsStage stage)
		{
			object value = stage.GetObject();
			m_addMsStage.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcIRawFileWriter.AddMsStage({0})", value)); }
		}

		/// <summary>
		/// Mirrors AddMassRanges with the loaded MsStage type as the element type. A null input
		/// reaches the builder as null, and an empty input as an empty array.
		/// </summary>
		public void AddMsStages(IEnumerable<IwMsStage> stages)
		{
			List<IwMsStage> list = null;
			if (stages != null)
			{
				list = new List<IwMsStage>(stages);
			}
			Array value = null;
			if (list != null)
			{
				value = Array.CreateInstance(Type_MsStage, list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					value.SetValue(list[i].GetObject(), i);
				}
			}
			m_addMsStages.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg("CcIRawFileWriter.AddMsStages(...)"); }
		}

		/// <summary>
		/// Uses the same IwRange unwrapping as AddMassRange, but forwards to the builder's source
		/// fragmentation range method.
		/// </summary>
		public void AddSourceFragmentationMassRange(IwRange range)
		{
			object value = range.GetObject();
			m_addSourceFragmentationMassRange.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcIRawFileWriter.AddSourceFragmentationMassRange({0})", value)); }
		}

		/// <summary>
		/// Forwards one double to the builder, like AddCompensationVoltageValue.
		/// </summary>
		public void AddSourceFragmentationValue(double value)
		{
			m_addSourceFragmentationValue.Invoke(m_scanEventBuilder, new object[] { value });
			if (DebugMsg.Collecting) { DebugMsg.Msg(string.Format("CcIRawFileWriter.AddSourceFragmentationValue({0})", value)); }
		}
		
		#endregion

		#region Content Out
		
		/// <summary>
		/// Returns the wrapped builder reference itself, so callers can pass it to other reflected
		/// calls. Changes made through that reference show up in this wrapper's properties.
		/// </summary>
		public object GetObject()
		{
			if (DebugMsg.Collecting) { DebugMsg.Msg("CcScanEventBuilder content ACCESS"); }
			return m_scanEventBuilder;
		}
		
		#endregion
	}
}
