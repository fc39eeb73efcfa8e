/*
 * Wraps a writer object that comes from a separately loaded assembly and forwards calls to it
 * through reflection. A static LoadType step resolves the interface types and MethodInfo handles
 * once per data assembly and checks that every one exists. Each instance then holds one target
 * object, and each Write method unwraps any Iw arguments with GetObject, invokes the cached method
 * and unboxes the bool result. The Type_ properties resolved here are shared with the mass spec
 * writer and instrument data wrappers, which call this LoadType before their own lookups.
 */
namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
	using System;
	using System.Reflection;
	using Brimerel.Prometheus.IoWrapper;

	internal class CcIAnalogDeviceWriter : IDisposable, IwIAnalogDeviceWriter
	{
		/// <summary>
		/// Data assembly of the last successful load; assigned only at the very end of LoadType, so
		/// a load that throws is attempted again on the next call.
		/// </summary>
		static Assembly m_cache     = null;
		/// <summary>
		/// Set by the parameterless LoadType once the default data assembly has loaded, so later
		/// constructors skip loading.
		/// </summary>
		static Assembly m_asm       = null;

		static Type     m_iAnalogDeviceWriterType = null;
		static MethodInfo m_methodDispose         = null;
		static MethodInfo m_methodWriteInstrumentInfo    = null;
		static MethodInfo m_methodWriteInstExpectedRunTime = null;
		static MethodInfo m_methodWriteStatusLogHeader   = null;
		static MethodInfo m_methodWriteInstComments      = null;
		static MethodInfo m_methodWriteInstData          = null;

		/// <summary>
		/// Target object from the loaded assembly; Dispose sets it to null, so the Write methods
		/// are meant for use only before disposal.
		/// </summary>
		object m_iAnalogDeviceWriter = null;

		internal static Type Type_IInstrumentDataAccess { get; set; }
		internal static Type Type_IAnalogScanIndex { get; set; }
		internal static Type Type_IHeaderItem { get; set; }
		/// <summary>
		/// Base writer interface; four of the Write methods are looked up on it rather than on the
		/// analog interface, which must therefore inherit it.
		/// </summary>
		static private Type m_iBaseDeviceWriterType { get; set; }

		internal static void LoadType (Assembly data, Assembly writer, Assembly reader)
		{
			// Several wrappers call this with the same assembly, so an unchanged data assembly
			// returns at once with all handles already in place.
			if (data == m_cache)
				return;
			// Cleared before any lookup so that if a check below throws, the cache no longer names
			// a partly loaded assembly.
			m_cache = null;

			// Must run first because it supplies Type_IAnalogDeviceWriter, which is read a few
			// lines below.
			CcDeviceWriterFactory.LoadType (data, writer, reader);

			Type_IInstrumentDataAccess = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".IInstrumentDataAccess");
			Type_IAnalogScanIndex = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IAnalogScanIndex");
			Type_IHeaderItem = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IHeaderItem");
			m_iBaseDeviceWriterType = AssemblyHelper.GetAssemblyType (data, AssemblyHelper.NwDataName + ".Interfaces.IBaseDeviceWriter");

			m_iAnalogDeviceWriterType = CcDeviceWriterFactory.Type_IAnalogDeviceWriter;
			m_iAnalogDeviceWriterType.GetMethods ();
			m_iAnalogDeviceWriterType.GetProperties ();

			// Dispose is taken from IDisposable itself; invoking this interface method on the
			// target reaches its implementation, which the IDisposable check below requires.
			m_methodDispose                = typeof(IDisposable).GetMethod ("Dispose");
			m_methodWriteInstrumentInfo    = m_iBaseDeviceWriterType.GetMethod ("WriteInstrumentInfo",    new Type[] { Type_IInstrumentDataAccess });
			m_methodWriteInstExpectedRunTime = m_iBaseDeviceWriterType.GetMethod ("WriteInstExpectedRunTime", new Type[] { typeof(double) });
			// The header parameter is an array of the foreign IHeaderItem type, so the signature
			// is built with MakeArrayType.
			m_methodWriteStatusLogHeader   = m_iBaseDeviceWriterType.GetMethod ("WriteStatusLogHeader",   new Type[] { Type_IHeaderItem.MakeArrayType () });
			m_methodWriteInstComments      = m_iBaseDeviceWriterType.GetMethod ("WriteInstComments",      BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string) }, null);
			// WriteInstData is declared on the analog interface itself, unlike the four methods
			// resolved on the base interface above.
			m_methodWriteInstData          = m_iAnalogDeviceWriterType.GetMethod ("WriteInstData",        BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(double[]), Type_IAnalogScanIndex }, null);

			// Any unresolved method aborts the load, and m_cache stays null so the next call
			// starts over.
			if ((m_methodDispose == null) ||
			    (m_methodWriteInstrumentInfo == null) ||
			    (m_methodWriteInstExpectedRunTime == null) ||
			    (m_methodWriteStatusLogHeader == null) ||
			    (m_methodWriteInstComments == null) ||
			    (m_methodWriteInstData == null)
			    ) {
				throw new ReflectionTypeLoadException (new Type[] {}, new Exception[] {}, "Error loading all properties of IAnalogDeviceWriter from " + data.GetName ());
			}

			// Methods resolved on the base interface can be invoked on an analog target only if
			// the analog interface derives from the base one.
			if (!m_iBaseDeviceWriterType.IsAssignableFrom (m_iAnalogDeviceWriterType))
				throw new ReflectionTypeLoadException (new Type[] {}, new Exception[] {}, m_iAnalogDeviceWriterType.FullName + " doesn't implement " + m_iBaseDeviceWriterType.FullName);

			if (! typeof(IDisposable).IsAssignableFrom (m_iAnalogDeviceWriterType))
				throw new ReflectionTypeLoadException (new Type[] {}, new Exception[] {}, m_iAnalogDeviceWriterType.FullName + " doesn't implement " + typeof(IDisposable).FullName);
		 
			m_cache = data;
		}

		internal static void LoadType ()
		{
			// m_asm is assigned only after LoadType returns, so a load that throws leaves it null
			// and the next constructor tries again.
			if (m_asm == null) {
				Assembly asm = AssemblyHelper.NwDataAssembly;
				LoadType (asm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
				m_asm = asm;
			}
		}

		internal CcIAnalogDeviceWriter (object o)
		{
			LoadType ();
			if (DebugMsg.Collecting)
				DebugMsg.Msg ("Creating CcIAnalogDeviceWriter(" + o + ")");

			// Objects of the wrong type are rejected here; a null o also fails IsInstanceOfType
			// and throws InvalidCastException.
			if (!m_iAnalogDeviceWriterType.IsInstanceOfType (o))
				throw new InvalidCastException ("object is not of type " + m_iAnalogDeviceWriterType.FullName);

			m_iAnalogDeviceWriter = o;
		}

		~CcIAnalogDeviceWriter ()
		{
			Dispose (false);
		}

		/// <summary>
		/// Clears the target before invoking its Dispose, so a second call finds null and does
		/// nothing. The finalizer passes false and only drops the reference, and exceptions from
		/// the target's Dispose are swallowed.
		/// </summary>
		protected void Dispose (bool disposeEvenManagedStuff)
		{
			if (DebugMsg.Collecting)
				DebugMsg.Msg ("CcIAnalogDeviceWriter.Dispose");
			object o = m_iAnalogDeviceWriter;
			m_iAnalogDeviceWriter = null;
			if (disposeEvenManagedStuff && (o != null) && (m_methodDispose!=null)) {
				try	{ m_methodDispose.Invoke (o, null); } catch { }
			}
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		public bool WriteInstrumentInfo (IwInstrumentData instrumentData)
		{
			object id = instrumentData.GetObject ();
			// Exceptions thrown by the target arrive wrapped in TargetInvocationException, as with
			// any reflective Invoke; the returned object is unboxed as bool.
			bool retval = (bool) m_methodWriteInstrumentInfo.Invoke (m_iAnalogDeviceWriter, new object[] { id });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIAnalogDeviceWriter.WriteInstrumentInfo({0}) -> {1}", id, retval));
			return retval;
		}

		public bool WriteInstExpectedRunTime (double runtime)
		{
			bool retval = (bool) m_methodWriteInstExpectedRunTime.Invoke (m_iAnalogDeviceWriter, new object[] { runtime });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIAnalogDeviceWriter.WriteInstExpectedRunTime({0}) -> {1}", runtime, retval));
			return retval;
		}

		public bool WriteStatusLogHeader (IwHeaderItem[] headerItems)
		{
			Array args = null;
			string item_count = "null";
			if (headerItems != null) {
				// A typed array of the foreign IHeaderItem type is built because the parameter has
				// that array type and an object[] would not match. Example: three items give an
				// array of length 3 and the log text "...(3)"; a null input is passed on as null.
				args = Array.CreateInstance (Type_IHeaderItem, headerItems.Length);
				for (int i = 0; i < headerItems.Length; i++) {
					// Every element must be non-null, since GetObject is called on it.
					args.SetValue (headerItems [i].GetObject (), i);
				}
				item_count = string.Format("...({0})",headerItems.Length );
			}
			bool retval = (bool) m_methodWriteStatusLogHeader.Invoke (m_iAnalogDeviceWriter, new object[] { args });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIAnalogDeviceWriter.WriteStatusLogHeader({0}) -> {1}", item_count, retval));
			return retval;
		}

		public bool WriteInstComments (string comment1, string comment2)
		{
			bool retval = (bool) m_methodWriteInstComments.Invoke (m_iAnalogDeviceWriter, new object[] { comment1, comment2 });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIAnalogDeviceWriter.WriteInstComments({0}, {1}) -> {2}", comment1, comment2, retval));
			return retval;
		}

		public bool WriteInstData (double[] instData, IwAnalogScanIndex scanIndex)
		{
			// scanIndex must be non-null because GetObject is called on it; instData is passed on
			// exactly as given.
			object scan_index = scanIndex.GetObject ();
			bool retval = (bool) m_methodWriteInstData.Invoke (m_iAnalogDeviceWriter, new object[] { instData, scan_index });
			if (DebugMsg.Collecting)
				DebugMsg.Msg (string.Format ("CcIAnalogDeviceWriter.WriteInstData(..., {0}) -> {1}", scan_index, retval));
			return retval;
		}
	}
}
