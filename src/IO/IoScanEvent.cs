/*
 * Wraps a scan-event object from an assembly that is reached only through reflection, and exposes
 * its settings as typed properties and append-style methods for the IwScanEventBuilder interface.
 * The static LoadType methods resolve the foundation type, its parameterless constructor and the
 * named properties and methods once. They cache these in static fields, which each instance then
 * applies to its own m_scanEvent object. Enum and TriState values cross the boundary as plain
 * integers, and some TriState flags are remapped through the On/Any/Off or Off/On/Any helper pairs
 * at the bottom. List-like data (calibrators, mass ranges, reactions and source-fragmentation
 * data) is appended by first growing the foundation's count property and then filling the new
 * slots by index, while GetObject hands out the wrapped object itself.
 */
namespace Brimerel.Prometheus.IoWrapper.IO {
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>
	/// Instances come only from the parameterless constructor, which forces the static reflection
	/// cache to load before any wrapped member is used; the two members the foundation type lacks
	/// (MultiNotch writes and compensation voltage values) throw InvalidOperationException instead.
	/// </summary>
	internal class IoScanEvent : IwScanEventBuilder {
		#region Reflection
		/// <summary>
		/// Set only after LoadType(Assembly) returns without throwing, so a null here means the
		/// cache is not yet usable and the next construction repeats the whole lookup.
		/// </summary>
		private static Assembly m_asm;
		/// <summary>
		/// Foundation ScanEvent type resolved from the IO assembly; the PropertyInfo and MethodInfo
		/// fields below are all taken from it.
		/// </summary>
		private static Type m_scanEventType;
		/// <summary>
		/// Parameterless constructor of the foundation type, invoked once per wrapper instance to
		/// create m_scanEvent.
		/// </summary>
		private static ConstructorInfo m_ctor;

		/// <summary>
		/// Flag and value properties of the foundation event; each wrapped property below reads and
		/// writes through one of these against m_scanEvent.
		/// </summary>
		private static PropertyInfo m_accurateMass;
		private static PropertyInfo m_compensationVoltage;
		private static PropertyInfo m_compensationVoltType;
		private static PropertyInfo m_corona;
		private static PropertyInfo m_dependent;
		private static PropertyInfo m_detector;
		private static PropertyInfo m_detectorValue;
		private static PropertyInfo m_electronCaptureDissociation;
		private static PropertyInfo m_electronCaptureDissociationValue;
		private static PropertyInfo m_electronTransferDissociation;
		private static PropertyInfo m_electronTransferDissociationValue;
		private static PropertyInfo m_enhanced;
		private static PropertyInfo m_fieldFreeRegion;
		private static PropertyInfo m_higherEnergyCiD;
		private static PropertyInfo m_higherEnergyCiDValue;
		private static PropertyInfo m_ionizationMode;
		private static PropertyInfo m_isCustom;
		private static PropertyInfo m_isValid;
		private static PropertyInfo m_lock;
		private static PropertyInfo m_massAnalyzer;
		private static PropertyInfo m_mSOrder;
		private static PropertyInfo m_multiplePhotonDissociation;
		private static PropertyInfo m_multiplePhotonDissociationValue;
		private static PropertyInfo m_multiplex;
		private static PropertyInfo m_multiStateActivation;
		private static PropertyInfo m_name;
		private static PropertyInfo m_paramA;
		private static PropertyInfo m_paramB;
		private static PropertyInfo m_paramF;
		private static PropertyInfo m_paramK;
		private static PropertyInfo m_paramR;
		private static PropertyInfo m_paramV;
		private static PropertyInfo m_photoIonization;
		private static PropertyInfo m_polarity;
		private static PropertyInfo m_pulsedQDissociation;
		private static PropertyInfo m_pulsedQDissociationValue;
		private static PropertyInfo m_scanData;
		private static PropertyInfo m_scanMode;
		private static PropertyInfo m_scanTypeIndex;
		private static PropertyInfo m_sectorScan;
		private static PropertyInfo m_sourceFragmentation;
		private static PropertyInfo m_sourceFragmentationType;
		private static PropertyInfo m_supplementalActivation;
		private static PropertyInfo m_turboScan;
		private static PropertyInfo m_ultra;
		private static PropertyInfo m_wideband;

		/// <summary>
		/// Count properties that size the foundation's indexed lists; the Add methods grow these
		/// before writing into the new slots by index.
		/// </summary>
		private static PropertyInfo m_massCalibratorCount;
		private static PropertyInfo m_massRangeCount;
		private static PropertyInfo m_sourceFragmentationMassRangeCount;
		private static PropertyInfo m_sourceFragmentationInfoCount;
		private static PropertyInfo m_massCount;

		/// <summary>
		/// Indexed members of the foundation event: the typed setters take an int index plus a
		/// value, the two range setters take the foundation Range type, and GetMassCalibrator reads
		/// by index.
		/// </summary>
		private static MethodInfo m_methodSetSourceFragmentationMassRange;
		private static MethodInfo m_methodSetMassRange;
		private static MethodInfo m_methodSetMassCalibrator;
		private static MethodInfo m_methodSetMass;
		private static MethodInfo m_methodSetEnergy;
		private static MethodInfo m_methodSetIsolationWidth;
		private static MethodInfo m_methodSetIsolationWidthOffset;
		private static MethodInfo m_methodSetEnergyValid;
		private static MethodInfo m_methodSetActivation;
		private static MethodInfo m_methodSetIsMultipleActivation;
		private static MethodInfo m_methodSetSourceFragmentationInfo;
		private static MethodInfo m_methodGetMassCalibrator;
		private static MethodInfo m_methodSetFirstPrecursorMass;
		private static MethodInfo m_methodSetLastPrecursorMass;
		private static MethodInfo m_methodSetPrecursorRangeValidity;

		/// <summary>
		/// The foundation ScanEvent instance owned by this wrapper, created in the constructor and
		/// returned as-is by GetObject.
		/// </summary>
		private object m_scanEvent;

		/// <summary>
		/// Resolves and caches the reflected members from the given assembly, then throws
		/// ReflectionTypeLoadException if the constructor or any member in the check list is
		/// missing. Because the static fields are assigned before the check, a failed call can
		/// still leave some of them set, and only m_asm in the parameterless overload marks the
		/// cache as ready.
		/// </summary>
		internal static void LoadType(Assembly asm) {
			m_scanEventType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".ScanEvent");
			// The foundation Range type is needed only to pick the SetMassRange and
			// SetSourceFragmentationMassRange overloads by exact signature.
			var rangeType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".Range");

			m_scanEventType.GetMethods();
			m_scanEventType.GetProperties();

			// An empty Type array asks for the public constructor with no parameters;
			// GetConstructor returns null if there is none, and the check below turns that into an
			// exception.
			m_ctor = m_scanEventType.GetConstructor(new Type[] { });

			m_accurateMass = m_scanEventType.GetProperty("AccurateMass");
			m_compensationVoltage = m_scanEventType.GetProperty("CompensationVoltage");
			m_compensationVoltType = m_scanEventType.GetProperty("CompensationVoltType");
			m_corona = m_scanEventType.GetProperty("Corona");
			m_dependent = m_scanEventType.GetProperty("Dependent");
			m_detector = m_scanEventType.GetProperty("Detector");
			m_detectorValue = m_scanEventType.GetProperty("DetectorValue");
			m_electronCaptureDissociation = m_scanEventType.GetProperty("ElectronCaptureDissociation");
			m_electronCaptureDissociationValue = m_scanEventType.GetProperty("ElectronCaptureDissociationValue");
			m_electronTransferDissociation = m_scanEventType.GetProperty("ElectronTransferDissociation");
			m_electronTransferDissociationValue = m_scanEventType.GetProperty("ElectronTransferDissociationValue");
			m_enhanced = m_scanEventType.GetProperty("Enhanced");
			m_fieldFreeRegion = m_scanEventType.GetProperty("FieldFreeRegion");
			m_higherEnergyCiD = m_scanEventType.GetProperty("HigherEnergyCiD");
			m_higherEnergyCiDValue = m_scanEventType.GetProperty("HigherEnergyCiDValue");
			m_ionizationMode = m_scanEventType.GetProperty("IonizationMode");
			m_isCustom = m_scanEventType.GetProperty("IsCustom");
			m_isValid = m_scanEventType.GetProperty("IsValid");
			m_lock = m_scanEventType.GetProperty("Lock");
			m_massAnalyzer = m_scanEventType.GetProperty("MassAnalyzer");
			m_mSOrder = m_scanEventType.GetProperty("MSOrder");
			m_multiplePhotonDissociation = m_scanEventType.GetProperty("MultiplePhotonDissociation");
			m_multiplePhotonDissociationValue = m_scanEventType.GetProperty("MultiplePhotonDissociationValue");
			// Multiplex and the six Param fields are looked up under foundation names with an Sf
			// prefix, so the wrapper's property names play no part in these lookups.
			m_multiplex = m_scanEventType.GetProperty("SfMultiplex");
			m_multiStateActivation = m_scanEventType.GetProperty("MultiStateActivation");
			m_name = m_scanEventType.GetProperty("Name");
			m_paramA = m_scanEventType.GetProperty("SfParam_A");
			m_paramB = m_scanEventType.GetProperty("SfParam_B");
			m_paramF = m_scanEventType.GetProperty("SfParam_F");
			m_paramK = m_scanEventType.GetProperty("SfParam_K");
			m_paramR = m_scanEventType.GetProperty("SfParam_R");
			m_paramV = m_scanEventType.GetProperty("SfParam_V");
			m_photoIonization = m_scanEventType.GetProperty("PhotoIonization");
			m_polarity = m_scanEventType.GetProperty("Polarity");
			m_pulsedQDissociation = m_scanEventType.GetProperty("PulsedQDissociation");
			m_pulsedQDissociationValue = m_scanEventType.GetProperty("PulsedQDissociationValue");
			m_scanData = m_scanEventType.GetProperty("ScanData");
			m_scanMode = m_scanEventType.GetProperty("ScanMode");
			m_scanTypeIndex = m_scanEventType.GetProperty("ScanTypeIndex");
			m_sectorScan = m_scanEventType.GetProperty("SectorScan");
			m_sourceFragmentation = m_scanEventType.GetProperty("SourceFragmentation");
			m_sourceFragmentationType = m_scanEventType.GetProperty("SourceFragmentationType");
			m_supplementalActivation = m_scanEventType.GetProperty("SupplementalActivation");
			m_turboScan = m_scanEventType.GetProperty("TurboScan");
			m_ultra = m_scanEventType.GetProperty("Ultra");
			m_wideband = m_scanEventType.GetProperty("Wideband");

			m_massCalibratorCount = m_scanEventType.GetProperty("MassCalibratorCount");
			m_massRangeCount = m_scanEventType.GetProperty("MassRangeCount");
			m_sourceFragmentationMassRangeCount = m_scanEventType.GetProperty("SourceFragmentationMassRangeCount");
			m_sourceFragmentationInfoCount = m_scanEventType.GetProperty("SourceFragmentationInfoCount");
			m_massCount = m_scanEventType.GetProperty("MassCount");

			// These lookups pass exact parameter types so that GetMethod selects the (int, Range)
			// or (int, double) form; if no public method has that signature the result is null and
			// the check below fails.
			m_methodSetSourceFragmentationMassRange = m_scanEventType.GetMethod("SetSourceFragmentationMassRange", new Type[] { typeof(int), rangeType });
			m_methodSetMassRange = m_scanEventType.GetMethod("SetMassRange", new Type[] { typeof(int), rangeType });
			m_methodSetMassCalibrator = m_scanEventType.GetMethod("SetMassCalibrator", new Type[] { typeof(int), typeof(double) });
			m_methodSetMass = m_scanEventType.GetMethod("SetMass", new Type[] { typeof(int), typeof(double) });
			m_methodSetEnergy = m_scanEventType.GetMethod("SetEnergy", new Type[] { typeof(int), typeof(double) });
			m_methodSetIsolationWidth = m_scanEventType.GetMethod("SetIsolationWidth", new Type[] { typeof(int), typeof(double) });
			m_methodSetIsolationWidthOffset = m_scanEventType.GetMethod("SetIsolationWidthOffset", new Type[] { typeof(int), typeof(double) });
			// SetEnergyValid and SetActivation are looked up by name alone; GetMethod(string)
			// throws AmbiguousMatchException if the foundation type has more than one public
			// method with that name.
			m_methodSetEnergyValid = m_scanEventType.GetMethod("SetEnergyValid");
			m_methodSetActivation = m_scanEventType.GetMethod("SetActivation");
			m_methodSetIsMultipleActivation = m_scanEventType.GetMethod("SetIsMultipleActivation", new Type[] { typeof(int), typeof(bool) });
			m_methodSetSourceFragmentationInfo = m_scanEventType.GetMethod("SetSourceFragmentationInfo", new Type[] { typeof(int), typeof(double) });
			m_methodGetMassCalibrator = m_scanEventType.GetMethod("GetMassCalibrator", new Type[] { typeof(int) });
			m_methodSetFirstPrecursorMass = m_scanEventType.GetMethod("SetFirstPrecursorMass", new Type[] { typeof(int), typeof(double) });
			m_methodSetLastPrecursorMass = m_scanEventType.GetMethod("SetLastPrecursorMass", new Type[] { typeof(int), typeof(double) });
			m_methodSetPrecursorRangeValidity = m_scanEventType.GetMethod("SetPrecursorRangeValidity", new Type[] { typeof(int), typeof(bool) });

			// One missing member aborts the load, so no wrapper can be created against a
			// foundation assembly lacking any of the checked members.
			if (
			(m_ctor == null)
			|| (m_accurateMass == null)
			|| (m_compensationVoltage == null)
			|| (m_compensationVoltType == null)
			|| (m_corona == null)
			|| (m_dependent == null)
			|| (m_detector == null)
			|| (m_detectorValue == null)
			|| (m_electronCaptureDissociation == null)
			|| (m_electronCaptureDissociationValue == null)
			|| (m_electronTransferDissociation == null)
			|| (m_electronTransferDissociationValue == null)
			|| (m_enhanced == null)
			|| (m_fieldFreeRegion == null)
			|| (m_higherEnergyCiD == null)
			|| (m_higherEnergyCiDValue == null)
			|| (m_ionizationMode == null)
			|| (m_lock == null)
			|| (m_massAnalyzer == null)
			|| (m_mSOrder == null)
			|| (m_multiplePhotonDissociation == null)
			|| (m_multiplePhotonDissociationValue == null)
			|| (m_multiplex == null)
			|| (m_multiStateActivation == null)
			|| (m_name == null)
			|| (m_paramA == null)
			|| (m_paramB == null)
			|| (m_paramF == null)
			|| (m_paramK == null)
			|| (m_paramR == null)
			|| (m_paramV == null)
			|| (m_photoIonization == null)
			|| (m_polarity == null)
			|| (m_pulsedQDissociation == null)
			|| (m_pulsedQDissociationValue == null)
			|| (m_scanData == null)
			|| (m_scanMode == null)
			|| (m_scanTypeIndex == null)
			|| (m_sectorScan == null)
			|| (m_sourceFragmentation == null)
			|| (m_sourceFragmentationType == null)
			|| (m_supplementalActivation == null)
			|| (m_turboScan == null)
			|| (m_ultra == null)
			|| (m_wideband == null)
			|| (m_massCalibratorCount == null)
			|| (m_massRangeCount == null)
			|| (m_sourceFragmentationMassRangeCount == null)
			|| (m_sourceFragmentationInfoCount == null)
			|| (m_massCount == null)
			|| (m_methodSetSourceFragmentationMassRange == null)
			|| (m_methodSetMassRange == null)
			|| (m_methodSetMassCalibrator == null)
			|| (m_methodSetMass == null)
			|| (m_methodSetEnergy == null)
			|| (m_methodSetIsolationWidth == null)
			|| (m_methodSetIsolationWidthOffset == null)
			|| (m_methodSetEnergyValid == null)
			|| (m_methodSetActivation == null)
			|| (m_methodSetIsMultipleActivation == null)
			|| (m_methodSetSourceFragmentationInfo == null)
			|| (m_methodGetMassCalibrator == null)
			|| (m_methodSetFirstPrecursorMass == null)
			|| (m_methodSetLastPrecursorMass == null)
			|| (m_methodSetPrecursorRangeValidity == null)
			) {
				// The exception carries empty type and loader-exception arrays, so the assembly
				// name in the message is the only detail about where the lookup failed.
				throw new ReflectionTypeLoadException(new Type[] { }, new Exception[] { }, "Error loading all properties of ScanEvent from " + asm.GetName());
			}
		}

		/// <summary>
		/// Loads from AssemblyHelper.IoAssembly on first use; later calls return at once because
		/// m_asm is then non-null.
		/// </summary>
		internal static void LoadType() {
			if (m_asm == null) {
				var asm = AssemblyHelper.IoAssembly;
				LoadType(asm);
				// Recorded only after a successful load, so an exception from LoadType(asm)
				// propagates and leaves the cache marked as unloaded for the next attempt.
				m_asm = asm;
			}
		}

		/// <summary>
		/// Loads the reflection cache if needed before m_ctor is used, so constructing the first
		/// wrapper can throw the ReflectionTypeLoadException raised by LoadType.
		/// </summary>
		internal IoScanEvent() {
			LoadType();
			if (DebugMsg.Collecting) {
				DebugMsg.Msg("Creating IoScanEvent()");
			}
			// Invoke(null) supplies no arguments, which matches the parameterless constructor; an
			// exception thrown inside the foundation constructor arrives wrapped in
			// TargetInvocationException.
			m_scanEvent = m_ctor.Invoke(null);
		}
		#endregion Reflection

		#region wrapper methods and properties
		#region scan event foundation methods and properties
		/// <summary>
		/// Enum-valued properties cross the reflection boundary as int: the getter unboxes the
		/// foundation value to int and casts it to the wrapper enum, and the setter passes the
		/// enum's integer value, so both sides must use the same numbering.
		/// </summary>
		public EventAccurateMass AccurateMass {
			get {
				// The unboxing cast to int throws InvalidCastException if the foundation property
				// returns anything other than a boxed int or an enum whose underlying type is int.
				EventAccurateMass result = (EventAccurateMass)(int)m_accurateMass.GetValue(m_scanEvent, null);
				// The debug text is formatted only while DebugMsg.Collecting is true, so an
				// ordinary read costs just the reflection call.
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.AccurateMass -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.AccurateMass = {0}", value));
				}
				m_accurateMass.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// A TriState flag read with a plain cast, like this one, relies on the foundation storing
		/// it with TriState's own numbers; Dependent and ElectronCaptureDissociation remap instead.
		/// </summary>
		public TriState CompensationVoltage {
			get {
				TriState result = (TriState)(int)m_compensationVoltage.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.CompensationVoltage -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.CompensationVoltage = {0}", value));
				}
				m_compensationVoltage.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Same int round trip as AccurateMass, with CompensationVoltageType values assumed to
		/// match the foundation numbering.
		/// </summary>
		public CompensationVoltageType CompensationVoltType {
			get {
				CompensationVoltageType result = (CompensationVoltageType)(int)m_compensationVoltType.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.CompensationVoltType -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.CompensationVoltType = {0}", value));
				}
				m_compensationVoltType.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public TriState Corona {
			get {
				TriState result = (TriState)(int)m_corona.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Corona -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Corona = {0}", value));
				}
				m_corona.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Dependent is stored in Off/On/Any order: a stored 0 reads as Off, 1 as On and 2 as Any,
		/// and setting Any writes 2. A stored value outside 0 to 2 makes the getter throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public TriState Dependent {
			get {
				TriState result = FromOffOnAny((int)m_dependent.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Dependent -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Dependent = {0}", value));
				}
				m_dependent.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public DetectorType Detector {
			get {
				DetectorType result = (DetectorType)(int)m_detector.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Detector -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Detector = {0}", value));
				}
				m_detector.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Double properties are unboxed directly, so the foundation property must return a boxed
		/// double; a boxed float or int would make the cast throw.
		/// </summary>
		public double DetectorValue {
			get {
				double result = (double)m_detectorValue.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.DetectorValue -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.DetectorValue = {0}", value));
				}
				m_detectorValue.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Electron capture dissociation uses the On/Any/Off order instead: a stored 0 reads as On,
		/// and setting Off writes 2.
		/// </summary>
		public TriState ElectronCaptureDissociation {
			get {
				TriState result = FromOnAnyOff((int)m_electronCaptureDissociation.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronCaptureDissociation -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronCaptureDissociation = {0}", value));
				}
				m_electronCaptureDissociation.SetValue(m_scanEvent, ToOnAnyOff(value), null);
			}
		}

		public double ElectronCaptureDissociationValue {
			get {
				double result = (double)m_electronCaptureDissociationValue.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronCaptureDissociationValue -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronCaptureDissociationValue = {0}", value));
				}
				m_electronCaptureDissociationValue.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Unlike the electron capture flag above, the transfer flag is cast directly with no
		/// remapping.
		/// </summary>
		public TriState ElectronTransferDissociation {
			get {
				TriState result = (TriState)(int)m_electronTransferDissociation.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronTransferDissociation -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronTransferDissociation = {0}", value));
				}
				m_electronTransferDissociation.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public double ElectronTransferDissociationValue {
			get {
				double result = (double)m_electronTransferDissociationValue.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronTransferDissociationValue -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ElectronTransferDissociationValue = {0}", value));
				}
				m_electronTransferDissociationValue.SetValue(m_scanEvent, value, null);
			}
		}

		public TriState Enhanced {
			get {
				TriState result = (TriState)(int)m_enhanced.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Enhanced -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Enhanced = {0}", value));
				}
				m_enhanced.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public FieldFreeRegionType FieldFreeRegion {
			get {
				FieldFreeRegionType result = (FieldFreeRegionType)(int)m_fieldFreeRegion.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.FieldFreeRegion -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.FieldFreeRegion = {0}", value));
				}
				m_fieldFreeRegion.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Direct cast like ElectronTransferDissociation; the paired HigherEnergyCiDValue holds its
		/// numeric setting separately.
		/// </summary>
		public TriState HigherEnergyCiD {
			get {
				TriState result = (TriState)(int)m_higherEnergyCiD.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.HigherEnergyCiD -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.HigherEnergyCiD = {0}", value));
				}
				m_higherEnergyCiD.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public double HigherEnergyCiDValue {
			get {
				double result = (double)m_higherEnergyCiDValue.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.HigherEnergyCiDValue -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.HigherEnergyCiDValue = {0}", value));
				}
				m_higherEnergyCiDValue.SetValue(m_scanEvent, value, null);
			}
		}

		public IonizationModeType IonizationMode {
			get {
				IonizationModeType result = (IonizationModeType)(int)m_ionizationMode.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.IonizationMode -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.IonizationMode = {0}", value));
				}
				m_ionizationMode.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Booleans pass through unchanged in both directions; only the unboxing cast can fail.
		/// </summary>
		public bool IsCustom {
			get {
				bool result = (bool)m_isCustom.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.IsCustom -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.IsCustom = {0}", value));
				}
				m_isCustom.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Writes go straight to the foundation's IsValid property, and the wrapper keeps no
		/// validity state of its own.
		/// </summary>
		public bool IsValid {
			get {
				bool result = (bool)m_isValid.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.IsValid -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.IsValid = {0}", value));
				}
				m_isValid.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Plain TriState cast, the same convention as Corona and Enhanced.
		/// </summary>
		public TriState Lock {
			get {
				TriState result = (TriState)(int)m_lock.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Lock -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Lock = {0}", value));
				}
				m_lock.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public MassAnalyzerType MassAnalyzer {
			get {
				MassAnalyzerType result = (MassAnalyzerType)(int)m_massAnalyzer.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassAnalyzer -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassAnalyzer = {0}", value));
				}
				m_massAnalyzer.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public MSOrderType MSOrder {
			get {
				MSOrderType result = (MSOrderType)(int)m_mSOrder.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MSOrder -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MSOrder = {0}", value));
				}
				m_mSOrder.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// No foundation property backs this flag: reads report Any, and any write throws
		/// InvalidOperationException.
		/// </summary>
		public TriState MultiNotch {
			get {
				return TriState.Any;
			}
			set {
				throw new InvalidOperationException("MultiNotch is not supported by IoScanEvent.");
			}
		}

		/// <summary>
		/// Photon dissociation shares the On/Any/Off encoding with electron capture dissociation,
		/// so TriState.Any is written as 1.
		/// </summary>
		public TriState MultiplePhotonDissociation {
			get {
				TriState result = FromOnAnyOff((int)m_multiplePhotonDissociation.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MultiplePhotonDissociation -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MultiplePhotonDissociation = {0}", value));
				}
				m_multiplePhotonDissociation.SetValue(m_scanEvent, ToOnAnyOff(value), null);
			}
		}

		public double MultiplePhotonDissociationValue {
			get {
				double result = (double)m_multiplePhotonDissociationValue.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MultiplePhotonDissociationValue -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MultiplePhotonDissociationValue = {0}", value));
				}
				m_multiplePhotonDissociationValue.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Backed by the foundation's SfMultiplex and uses the Off/On/Any order, so TriState.On is
		/// written as 1.
		/// </summary>
		public TriState Multiplex {
			get {
				TriState result = FromOffOnAny((int)m_multiplex.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Multiplex -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Multiplex = {0}", value));
				}
				m_multiplex.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		/// <summary>
		/// Multi-state activation also uses Off/On/Any, so setting Off writes 0 and a stored 2
		/// reads back as Any.
		/// </summary>
		public TriState MultiStateActivation {
			get {
				TriState result = FromOffOnAny((int)m_multiStateActivation.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MultiStateActivation -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MultiStateActivation = {0}", value));
				}
				m_multiStateActivation.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		/// <summary>
		/// The string is passed through without checks or trimming; what a null name does is up to
		/// the foundation setter.
		/// </summary>
		public string Name {
			get {
				string result = (string)m_name.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Name -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Name = {0}", value));
				}
				m_name.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// The six Param flags read the Sf-prefixed foundation properties and use the Off/On/Any
		/// order; for example, ParamB set to Off writes 0 and a stored 1 reads back as On.
		/// </summary>
		public TriState ParamA {
			get {
				TriState result = FromOffOnAny((int)m_paramA.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamA -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamA = {0}", value));
				}
				m_paramA.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public TriState ParamB {
			get {
				TriState result = FromOffOnAny((int)m_paramB.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamB -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamB = {0}", value));
				}
				m_paramB.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public TriState ParamF {
			get {
				TriState result = FromOffOnAny((int)m_paramF.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamF -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamF = {0}", value));
				}
				m_paramF.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public TriState ParamK {
			get {
				TriState result = FromOffOnAny((int)m_paramK.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamK -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamK = {0}", value));
				}
				m_paramK.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public TriState ParamR {
			get {
				TriState result = FromOffOnAny((int)m_paramR.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamR -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamR = {0}", value));
				}
				m_paramR.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public TriState ParamV {
			get {
				TriState result = FromOffOnAny((int)m_paramV.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamV -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ParamV = {0}", value));
				}
				m_paramV.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public TriState PhotoIonization {
			get {
				TriState result = (TriState)(int)m_photoIonization.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.PhotoIonization -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.PhotoIonization = {0}", value));
				}
				m_photoIonization.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public PolarityType Polarity {
			get {
				PolarityType result = (PolarityType)(int)m_polarity.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Polarity -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Polarity = {0}", value));
				}
				m_polarity.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public TriState PulsedQDissociation {
			get {
				TriState result = (TriState)(int)m_pulsedQDissociation.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.PulsedQDissociation -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.PulsedQDissociation = {0}", value));
				}
				m_pulsedQDissociation.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public double PulsedQDissociationValue {
			get {
				double result = (double)m_pulsedQDissociationValue.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.PulsedQDissociationValue -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.PulsedQDissociationValue = {0}", value));
				}
				m_pulsedQDissociationValue.SetValue(m_scanEvent, value, null);
			}
		}

		public ScanDataType ScanData {
			get {
				ScanDataType result = (ScanDataType)(int)m_scanData.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ScanData -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ScanData = {0}", value));
				}
				m_scanData.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public ScanModeType ScanMode {
			get {
				ScanModeType result = (ScanModeType)(int)m_scanMode.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ScanMode -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ScanMode = {0}", value));
				}
				m_scanMode.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Exposed as long but stored as int: the getter widens the int, and the setter's (int)
		/// cast keeps only the low 32 bits in an unchecked context, so 4294967297 would be stored
		/// as 1.
		/// </summary>
		public long ScanTypeIndex {
			get {
				// Unboxing requires the exact boxed type, which the code takes to be int, and the
				// widening to long happens only afterwards.
				long result = (int)m_scanTypeIndex.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ScanTypeIndex -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.ScanTypeIndex = {0}", value));
				}
				m_scanTypeIndex.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public SectorScanType SectorScan {
			get {
				SectorScanType result = (SectorScanType)(int)m_sectorScan.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SectorScan -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SectorScan = {0}", value));
				}
				m_sectorScan.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Plain cast here, whereas SupplementalActivation below goes through the Off/On/Any
		/// mapping.
		/// </summary>
		public TriState SourceFragmentation {
			get {
				TriState result = (TriState)(int)m_sourceFragmentation.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentation -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentation = {0}", value));
				}
				m_sourceFragmentation.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public SourceFragmentationValueType SourceFragmentationType {
			get {
				SourceFragmentationValueType result = (SourceFragmentationValueType)(int)m_sourceFragmentationType.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentationType -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentationType = {0}", value));
				}
				m_sourceFragmentationType.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Supplemental activation is part of the Off/On/Any group, so TriState.Any is written as
		/// 2.
		/// </summary>
		public TriState SupplementalActivation {
			get {
				TriState result = FromOffOnAny((int)m_supplementalActivation.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SupplementalActivation -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SupplementalActivation = {0}", value));
				}
				m_supplementalActivation.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		public TriState TurboScan {
			get {
				TriState result = (TriState)(int)m_turboScan.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.TurboScan -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.TurboScan = {0}", value));
				}
				m_turboScan.SetValue(m_scanEvent, (int)value, null);
			}
		}

		public TriState Ultra {
			get {
				TriState result = (TriState)(int)m_ultra.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Ultra -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Ultra = {0}", value));
				}
				m_ultra.SetValue(m_scanEvent, (int)value, null);
			}
		}

		/// <summary>
		/// Wideband also uses Off/On/Any, so a stored 2 reads as Any and a stored 3 throws.
		/// </summary>
		public TriState Wideband {
			get {
				TriState result = FromOffOnAny((int)m_wideband.GetValue(m_scanEvent, null));
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Wideband -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.Wideband = {0}", value));
				}
				m_wideband.SetValue(m_scanEvent, ToOffOnAny(value), null);
			}
		}

		/// <summary>
		/// No foundation member is wired up for compensation voltage values, so this call throws
		/// InvalidOperationException.
		/// </summary>
		public void AddCompensationVoltageValue(double value) {
			throw new InvalidOperationException("AddCompensationVoltageValue is not supported by IoScanEvent.");
		}
		#endregion scan event foundation methods and properties

		#region MassCalibrator
		/// <summary>
		/// Private because the calibrator list is grown only through the Add methods, which set the
		/// count before writing the new slots.
		/// </summary>
		private int MassCalibratorCount {
			get {
				int result = (int)m_massCalibratorCount.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassCalibratorCount -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassCalibratorCount = {0}", value));
				}
				m_massCalibratorCount.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Returns the foundation's bool result, which both Add methods below discard.
		/// </summary>
		private bool SetMassCalibrator(int index, double massCalibrator) {
			bool result = (bool)m_methodSetMassCalibrator.Invoke(m_scanEvent, new object[] { index, massCalibrator });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetMassCalibrator({0}, {1}) -> {2}", index, massCalibrator, result));
			}
			return result;
		}

		/// <summary>
		/// The postfix increment reads the count, writes count + 1 back through the setter and
		/// keeps the old value as the index: with 3 calibrators, the new value goes to slot 3 and
		/// the count becomes 4.
		/// </summary>
		public void AddMassCalibrator(double value) {
			int index = MassCalibratorCount++;
			SetMassCalibrator(index, value);
		}

		/// <summary>
		/// Copies the sequence into a list first, so it is enumerated once and its size is known
		/// before the single resize; a null sequence makes the List constructor throw
		/// ArgumentNullException before anything changes.
		/// </summary>
		public void AddMassCalibrators(IEnumerable<double> value) {
			var collection = new List<double>(value);
			int from = MassCalibratorCount;
			// The count grows once before the loop: with 2 existing calibrators and 3 new values
			// the count becomes 5, and slots 2, 3 and 4 are filled in order. An empty sequence
			// writes back the same count and sets no slot.
			MassCalibratorCount = from + collection.Count;
			for (int i = 0; i < collection.Count; i++) {
				SetMassCalibrator(from + i, collection[i]);
			}
		}

		/// <summary>
		/// Reads one calibrator by index straight from the foundation with no range check in the
		/// wrapper; exceptions from the foundation method arrive wrapped in
		/// TargetInvocationException.
		/// </summary>
		public double GetMassCalibrator(int index) {
			double result = (double)m_methodGetMassCalibrator.Invoke(m_scanEvent, new object[] { index });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.GetMassCalibrator({0}) -> {1}", index, result));
			}
			return result;
		}
		#endregion MassCalibrator

		#region mass range
		/// <summary>
		/// Public, unlike the calibrator count, so callers can read or set the range count
		/// directly; setting it fills no slots.
		/// </summary>
		public int MassRangeCount {
			get {
				int result = (int)m_massRangeCount.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassRangeCount -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassRangeCount = {0}", value));
				}
				m_massRangeCount.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Passes the foundation Range object held by the IoRange rather than the wrapper itself,
		/// because the reflected method was resolved with the foundation Range type.
		/// </summary>
		private bool SetMassRange(int index, IoRange range) {
			bool result = (bool)m_methodSetMassRange.Invoke(m_scanEvent, new object[] { index, range.GetObject() });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetMassRange({0}, {1}) -> {2}", index, range, result));
			}
			return result;
		}

		/// <summary>
		/// The count is incremented before the cast runs, so an IwRange that is not an IoRange
		/// throws InvalidCastException after the count has already grown by one.
		/// </summary>
		public void AddMassRange(IwRange range) {
			int index = MassRangeCount++;
			SetMassRange(index, (IoRange)range);
		}

		/// <summary>
		/// Uses the same single-resize pattern as AddMassCalibrators: the list copy fixes the new
		/// count, then ranges fill slots from the old count upward. A non-IoRange element throws
		/// inside the loop after the count has been set, and later slots stay unwritten.
		/// </summary>
		public void AddMassRanges(IEnumerable<IwRange> value) {
			var collection = new List<IwRange>(value);
			int from = MassRangeCount;
			MassRangeCount = from + collection.Count;
			for (int i = 0; i < collection.Count; i++) {
				SetMassRange(from + i, (IoRange)collection[i]);
			}
		}
		#endregion mass range

		#region reaction
		/// <summary>
		/// Number of reaction slots in the foundation event; AddMsStage gives each reaction of a
		/// stage one index.
		/// </summary>
		public int MassCount {
			get {
				int result = (int)m_massCount.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassCount -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.MassCount = {0}", value));
				}
				m_massCount.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// The activation enum is passed as its int value, the same convention the enum properties
		/// use.
		/// </summary>
		private bool SetActivation(int index, ActivationType activationType) {
			bool result = (bool)m_methodSetActivation.Invoke(m_scanEvent, new object[] { index, (int)activationType });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetActivation({0}, {1}) -> {2}", index, activationType, result));
			}
			return result;
		}

		/// <summary>
		/// Collision energy is written as a plain double; whether it counts as NCE or eV is set
		/// separately through SetEnergyValid for the same index.
		/// </summary>
		private bool SetEnergy(int index, double collisionEnergy) {
			bool result = (bool)m_methodSetEnergy.Invoke(m_scanEvent, new object[] { index, collisionEnergy });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetEnergy({0}, {1}) -> {2}", index, collisionEnergy, result));
			}
			return result;
		}

		/// <summary>
		/// The energy-type enum is passed as its int value to the foundation's name-only
		/// SetEnergyValid lookup.
		/// </summary>
		private bool SetEnergyValid(int index, EnergyType energyType) {
			bool result = (bool)m_methodSetEnergyValid.Invoke(m_scanEvent, new object[] { index, (int)energyType });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetEnergyValid({0}, {1}) -> {2}", index, energyType, result));
			}
			return result;
		}

		private bool SetFirstPrecursorMass(int index, double value) {
			bool result = (bool)m_methodSetFirstPrecursorMass.Invoke(m_scanEvent, new object[] { index, value });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetFirstPrecursorMass({0}, {1}) -> {2}", index, value, result));
			}
			return result;
		}

		private bool SetIsolationWidth(int index, double isolationWidth) {
			bool result = (bool)m_methodSetIsolationWidth.Invoke(m_scanEvent, new object[] { index, isolationWidth });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetIsolationWidth({0}, {1}) -> {2}", index, isolationWidth, result));
			}
			return result;
		}

		private bool SetIsolationWidthOffset(int index, double isolationWidthOffset) {
			bool result = (bool)m_methodSetIsolationWidthOffset.Invoke(m_scanEvent, new object[] { index, isolationWidthOffset });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetIsolationWidthOffset({0}, {1}) -> {2}", index, isolationWidthOffset, result));
			}
			return result;
		}

		private bool SetLastPrecursorMass(int index, double value) {
			bool result = (bool)m_methodSetLastPrecursorMass.Invoke(m_scanEvent, new object[] { index, value });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetLastPrecursorMass({0}, {1}) -> {2}", index, value, result));
			}
			return result;
		}

		private bool SetIsMultipleActivation(int index, bool isMultipleActivation) {
			bool result = (bool)m_methodSetIsMultipleActivation.Invoke(m_scanEvent, new object[] { index, isMultipleActivation });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetIsMultipleActivation({0}, {1}) -> {2}", index, isMultipleActivation, result));
			}
			return result;
		}

		private bool SetMass(int index, double precursorMass) {
			bool result = (bool)m_methodSetMass.Invoke(m_scanEvent, new object[] { index, precursorMass });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetMass({0}, {1}) -> {2}", index, precursorMass, result));
			}
			return result;
		}

		private bool SetPrecursorRangeValidity(int index, bool value) {
			bool result = (bool)m_methodSetPrecursorRangeValidity.Invoke(m_scanEvent, new object[] { index, value });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetPrecursorRangeValidity({0}, {1}) -> {2}", index, value, result));
			}
			return result;
		}

		/// <summary>
		/// Appends each reaction of one stage as a new reaction slot: the count grows by the
		/// stage's reaction count first, then each slot gets ten indexed writes. With MassCount 1
		/// and a stage of two reactions, MassCount becomes 3 and slots 1 and 2 are filled.
		/// </summary>
		public void AddMsStage(IwMsStage stage) {
			// Throws InvalidCastException for any stage implementation other than IoMsStage,
			// before the count changes.
			var actualStage = (IoMsStage)stage;
			int from = MassCount;
			MassCount = from + actualStage.Reactions.Count;
			for (int i = 0; i < actualStage.Reactions.Count; i++) {
				var reaction = actualStage.Reactions[i];
				SetActivation(from + i, reaction.ActivationType);
				SetEnergy(from + i, reaction.CollisionEnergy);
				// The boolean chooses the energy type: true marks the collision energy as NCE,
				// false as eV.
				SetEnergyValid(from + i, reaction.CollisionEnergyValid ? EnergyType.NCE : EnergyType.eV);
				// The bool results of these writes are discarded, so the loop goes on to the next
				// field and reaction whatever the foundation reports.
				SetFirstPrecursorMass(from + i, reaction.FirstPrecursorMass);
				SetIsolationWidth(from + i, reaction.IsolationWidth);
				SetIsolationWidthOffset(from + i, reaction.IsolationWidthOffset);
				SetLastPrecursorMass(from + i, reaction.LastPrecursorMass);
				SetIsMultipleActivation(from + i, reaction.MultipleActivation);
				SetMass(from + i, reaction.PrecursorMass);
				SetPrecursorRangeValidity(from + i, reaction.PrecursorRangeIsValid);
			}
		}

		/// <summary>
		/// Stages are appended in enumeration order, and each call grows MassCount by its own
		/// reaction count, so later stages' reactions follow earlier ones.
		/// </summary>
		public void AddMsStages(IEnumerable<IwMsStage> stages) {
			foreach (var stage in stages) {
				AddMsStage(stage);
			}
		}
		#endregion reaction

		#region source fragmentation
		/// <summary>
		/// Private like the calibrator count; AddSourceFragmentationMassRange grows it one slot at
		/// a time.
		/// </summary>
		private int SourceFragmentationMassRangeCount {
			get {
				int result = (int)m_sourceFragmentationMassRangeCount.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentationMassRangeCount -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentationMassRangeCount = {0}", value));
				}
				m_sourceFragmentationMassRangeCount.SetValue(m_scanEvent, value, null);
			}
		}

		/// <summary>
		/// Unwraps the IoRange to its foundation object, as SetMassRange does, because the
		/// reflected method takes the foundation Range type.
		/// </summary>
		private bool SetSourceFragmentationMassRange(int index, IoRange range) {
			bool result = (bool)m_methodSetSourceFragmentationMassRange.Invoke(m_scanEvent, new object[] { index, range.GetObject() });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetSourceFragmentationMassRange({0}, {1}) -> {2}", index, range, result));
			}
			return result;
		}

		/// <summary>
		/// Increments the count, then writes into the old count as the index: with no ranges yet
		/// the range goes to slot 0 and the count becomes 1. The IoRange cast happens after the
		/// increment.
		/// </summary>
		public void AddSourceFragmentationMassRange(IwRange range) {
			int index = SourceFragmentationMassRangeCount++;
			SetSourceFragmentationMassRange(index, (IoRange)range);
		}

		/// <summary>
		/// Counts the source fragmentation values, separately from the source fragmentation mass
		/// ranges above.
		/// </summary>
		private int SourceFragmentationInfoCount {
			get {
				int result = (int)m_sourceFragmentationInfoCount.GetValue(m_scanEvent, null);
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentationInfoCount -> {0}", result));
				}
				return result;
			}
			set {
				if (DebugMsg.Collecting) {
					DebugMsg.Msg(String.Format("IoScanEvent.SourceFragmentationInfoCount = {0}", value));
				}
				m_sourceFragmentationInfoCount.SetValue(m_scanEvent, value, null);
			}
		}

		private bool SetSourceFragmentationInfo(int index, double fragmentationInfo) {
			bool result = (bool)m_methodSetSourceFragmentationInfo.Invoke(m_scanEvent, new object[] { index, fragmentationInfo });
			if (DebugMsg.Collecting) {
				DebugMsg.Msg(String.Format("IoScanEvent.SetSourceFragmentationInfo({0}, {1}) -> {2}", index, fragmentationInfo, result));
			}
			return result;
		}

		/// <summary>
		/// Appends one value with the same postfix-increment pattern: with two values present it
		/// goes to slot 2 and the count becomes 3.
		/// </summary>
		public void AddSourceFragmentationValue(double value) {
			int index = SourceFragmentationInfoCount++;
			SetSourceFragmentationInfo(index, value);
		}
		#endregion source fragmentation
		#endregion wrapper methods and properties

		/// <summary>
		/// Hands out the wrapped foundation object itself, so changes made through it and through
		/// this wrapper affect the same object.
		/// </summary>
		public object GetObject() {
			if (DebugMsg.Collecting) {
				DebugMsg.Msg("ScanEvent FOUNDATION ACCESS");
			}
			return m_scanEvent;
		}

		public override string ToString() {
			// Uses the foundation object's own text and returns null rather than throwing when
			// there is no object.
			return  m_scanEvent == null ? null : m_scanEvent.ToString();
		}

		/// <summary>
		/// Maps TriState to the On/Any/Off integer order used by ElectronCaptureDissociation and
		/// MultiplePhotonDissociation: On is 0, Any 1 and Off 2. Any other TriState value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static int ToOnAnyOff(TriState value) {
			switch (value) {
				case (TriState.On):
					return 0;
				case (TriState.Any):
					return 1;
				case (TriState.Off):
					return 2;
				default:
					throw new ArgumentOutOfRangeException("A value must be in the standard TriState range, found " + value);
			}
		}

		/// <summary>
		/// Inverse of ToOnAnyOff for values read back; a stored 3 or -1, for example, throws rather
		/// than being mapped.
		/// </summary>
		private static TriState FromOnAnyOff(int value) {
			switch (value) {
				case 0:
					return TriState.On;
				case 1:
					return TriState.Any;
				case 2:
					return TriState.Off;
				default:
					throw new ArgumentOutOfRangeException("A value between 0 and 2 is expected, found " + value);
			}
		}

		/// <summary>
		/// Maps TriState to the Off/On/Any order used by Dependent, Multiplex,
		/// MultiStateActivation, the six Param flags, SupplementalActivation and Wideband: Off is
		/// 0, On 1 and Any 2.
		/// </summary>
		private static int ToOffOnAny(TriState value) {
			switch (value) {
				case TriState.Off:
					return 0;
				case TriState.On:
					return 1;
				case TriState.Any:
					return 2;
				default:
					throw new ArgumentOutOfRangeException("A value must be in the standard TriState range, found " + value);
			}
		}

		/// <summary>
		/// Inverse of ToOffOnAny: 0 reads as Off, 1 as On and 2 as Any, and any other stored value
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		private static TriState FromOffOnAny(int value) {
			switch (value) {
				case 0:
					return TriState.Off;
				case 1:
					return TriState.On;
				case 2:
					return TriState.Any;
				default:
					throw new ArgumentOutOfRangeException("A value between 0 and 2 is expected, found " + value);
			}
		}
	}
}
