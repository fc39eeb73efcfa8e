/*
 * Finds and loads a matching set of wrapper assemblies for a WrapperSystem in two steps. ProbeFor
 * inspects candidates without running them: for ByAppDomain it works in the current domain,
 * otherwise it builds a separate AppDomain, creates a ProbingLoader there through remoting,
 * reflection-only loads each candidate, runs the LoadCheck routines and returns the names of the
 * first set that passes. Load then loads those names for real in the current domain, checks them
 * again and publishes them through AssemblyHelper. When CommonCore is loaded from files,
 * assemblies may be copied into a per-application temporary folder under a named mutex and loaded
 * from the copy, with outcomes cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Brimerel.Prometheus.IoWrapper
{
  // http://stackoverflow.com/questions/4368201/appdomain-currentdomain-basedirectory-vs-system-io-directory-getcurrentdirect
  public class ProbingLoader : MarshalByRefObject
  {
    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error report why CreateFileW failed, which
    /// TryLoadByImport uses to detect a copy that another process holds open.
    /// </summary>
    [DllImport( "kernel32", CharSet = CharSet.Unicode, SetLastError = true )]
    static extern IntPtr CreateFileW( string name, uint desiredAccess, uint shareMode, IntPtr security, uint creationDisposition, uint flagsAndAttributes, IntPtr template );
    [DllImport( "kernel32", CharSet = CharSet.Unicode, SetLastError = true )]
    static extern bool CloseHandle( IntPtr handle );
    /// <summary>
    /// Win32 values for CreateFileW: CREATE_ALWAYS creates or truncates the file, a share mode of
    /// zero bars any other handle while ours is open, and 32 is the error returned when another
    /// handle already holds the file.
    /// </summary>
    const uint CREATE_ALWAYS = 2;
    const uint GENERIC_READ = 0x80000000;
    const uint GENERIC_WRITE = 0x40000000;
    const uint FILE_SHARE_NONE = ( 0 );
    const uint FILE_FLAGS_NONE = ( 0 );
    const int ERROR_SHARING_VIOLATION = 32;

    /// <summary>
    /// Chooses where candidates come from: a file under the base path, loading by name through
    /// normal probing, entries in the global assembly cache, or assemblies already loaded in the
    /// current domain.
    /// </summary>
    public enum Lookup
    {
      ByFile,
      ByLoad,
      ByGac,
      ByAppDomain,
    }

    /// <summary>
    /// Set through Set after construction, because CreateInstanceAndUnwrap in ProbeFor uses the
    /// parameterless constructor.
    /// </summary>
    private WrapperSystem m_system;
    private string m_basePath;
    private Lookup m_lookup;

    public void Set( WrapperSystem system, Lookup lookup, string basePath )
    {
      m_system = system;
      m_lookup = lookup;
      m_basePath = basePath;
    }

    public ProbingLoader()
    { }
    public ProbingLoader( WrapperSystem system, Lookup lookup, string basePath )
    {
      Set( system, lookup, basePath );
    }

    /// <summary>
    /// Asks the Gac enumerator for every entry matching the partial name and returns their display
    /// names, disposing each entry once its name is read.
    /// </summary>
    private static string[] GacResolve( string partial )
    {
      using( Gac gac = new Gac( partial ) )
      {
        var list = new List<Gac.IEntry>( gac );
        // The negated comparison sorts newest first, so with versions 1.5 and 2.0 the 2.0 entry is
        // tried first by TestForUseability.
        list.Sort( ( entry1, entry2 ) => -entry1.Version.CompareTo( entry2.Version ) );
        var result = new string[ list.Count ];
        for( int i = 0; i < list.Count; ++i )
        {
          result[ i ] = list[ i ].DisplayName;
          list[ i ].Dispose();
        }
        return result;
      }
    }

    /// <summary>
    /// Builds the reflection-only candidate list for one simple assembly name according to
    /// m_lookup; for ByAppDomain the already loaded assemblies are returned as they are.
    /// </summary>
    private List<Assembly> ListAssembliesForTest( string assemblyName )
    {
      var result = new List<Assembly>();
      switch( m_lookup )
      {
      case Lookup.ByLoad:
        try
        {
          // A name that cannot be resolved just leaves the list empty.
          result.Add( Assembly.ReflectionOnlyLoad( assemblyName ) );
        }
        catch
        { }
        break;
      case Lookup.ByAppDomain:
        foreach( var assembly in AppDomain.CurrentDomain.GetAssemblies() )
        {
          if( assembly.GetName().Name.Equals( assemblyName, StringComparison.InvariantCultureIgnoreCase ) )
            result.Add( assembly );
        }
        break;
      case Lookup.ByGac:
        foreach( var filename in GacResolve( assemblyName ) )
        {
          try
          {
            result.Add( Assembly.ReflectionOnlyLoad( filename ) );
          }
          catch
          {
          }
        }
        break;
      case Lookup.ByFile:
      default:
        {
          // Not caught here: when probing the writer the exception ends ProbeFor with null, and
          // when listing readers it only makes the current candidate fail.
          result.Add( Assembly.ReflectionOnlyLoadFrom( Path.GetFullPath( Path.Combine( m_basePath, assemblyName + ".DLL" ) ) ) );
          break;
        }
      }
      return result;
    }

    private List<Assembly> ListAssembliesForTest()
    {
      return ListAssembliesForTest( GetStandardAssemblyName( m_system ) );
    }

    /// <summary>
    /// Maps the system to the simple name of its primary assembly; Foundation picks the 32- or
    /// 64-bit file by process bitness, and any other system yields null.
    /// </summary>
    private static string GetStandardAssemblyName( WrapperSystem system )
    {
      switch( system )
      {
      case WrapperSystem.CommonCore:
        return AssemblyHelper.NwWriterName;
      case WrapperSystem.Foundation:
        return AssemblyHelper.Is64Bit ? AssemblyHelper.IoFileName64 : AssemblyHelper.IoFileName32;
      default:
        return null;
      }
    }

    /// <summary>
    /// Returns the full, checked set of assemblies for one candidate, or null if any step throws or
    /// the system is not handled.
    /// </summary>
    private Assembly[] TestForUseability( Assembly candidate )
    {
      try
      {
        // Reflection-only loads do not resolve dependencies by themselves, so for file and name
        // lookups the handler is attached only for the duration of this check.
        if( m_lookup == Lookup.ByFile || m_lookup == Lookup.ByLoad )
          AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;

        switch( m_system )
        {
        // Writer, Core Framework, Reader
        case WrapperSystem.CommonCore:
          {
            CommonCore.CcDeviceWriterFactory.LoadType( null, candidate, null );
            var coreAssembly = CommonCore.CcDeviceWriterFactory.Type_IAnalogDeviceWriter.Assembly;
            var readerCandidates = ListAssembliesForTest( AssemblyHelper.NwReaderName );
            // With several readers, such as GAC versions, only the one whose version equals the
            // writer candidate's is kept; zero or several left means the candidate is rejected.
            if( readerCandidates.Count > 1 )
            {
              var toMatch = candidate.GetName().Version;
              readerCandidates = readerCandidates.Where( n => n.GetName().Version == toMatch ).ToList();
            }
            if( readerCandidates.Count != 1 )
              return null;
            var readerCandidate = readerCandidates[ 0 ];

            CommonCore.LoadCheck.Execute( coreAssembly, candidate, readerCandidate );
            // The order core, writer, reader is the order Load(AssemblyName[]) reads from
            // names[0], names[1] and names[2].
            return new[] { coreAssembly, candidate, readerCandidate };
          }
        // Foundations Version of code
        case WrapperSystem.Foundation:
          IO.LoadCheck.Execute( candidate );
          return new[] { candidate };
        }
      }
      catch
      {
      }
      finally
      {
        if( m_lookup == Lookup.ByFile || m_lookup == Lookup.ByLoad )
          AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;
      }
      return null;
    }

    /// <summary>
    /// Resolves dependencies in the reflection-only context; returning null lets the request fail
    /// normally.
    /// </summary>
    private Assembly CurrentDomain_ReflectionOnlyAssemblyResolve( object sender, ResolveEventArgs args )
    {
      Assembly result;
      if( m_lookup == Lookup.ByLoad )
      {
        try
        {
          result = Assembly.ReflectionOnlyLoad( args.Name );
        }
        catch
        {
          return null;
        }
      }
      else
      {
        string filename = args.Name;
        int firstComma = filename.IndexOf( ',' );
        if( firstComma > 0 )
          filename = filename.Substring( 0, firstComma );
        try
        {
          filename = Path.Combine( m_basePath ?? Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), filename + ".dll" );
          if( File.Exists( filename ) )
          {
            result = Assembly.ReflectionOnlyLoadFrom( filename );
          }
          else
          {
            return null;
          }
        }
        catch
        {
          return null;
        }
      }
      return result;
    }

    // http://stackoverflow.com/questions/1053446/shadow-copying-not-working-when-application-manifest-is-present

    static Dictionary<string, Assembly> m_loadedByFileImport = new Dictionary<string, Assembly>( StringComparer.InvariantCultureIgnoreCase );
    /// <summary>
    /// The temporary folder is sought only once per domain; if that attempt fails it stays null and
    /// loads fall back to the original files without copying.
    /// </summary>
    static string m_temporaryFolder = null;
    static bool m_temporaryFolderSeeked = false;
    static string m_firstAssemblyFolder = null;

    /// <summary>
    /// Loads in place and records the outcome in m_loadedByFileImport, keyed case-insensitively by
    /// path; a stored null marks a known failure so it is not retried.
    /// </summary>
    private static Assembly TryLoadByImportNoCopy( string filename )
    {
      Assembly result = null;
      try
      {
        result = Assembly.LoadFrom( filename );
      }
      catch
      { }
      m_loadedByFileImport[ filename ] = result;
      return result;
    }

    /// <summary>
    /// Turns a path into one folder or mutex name: "C:\Program Files\App" becomes
    /// "C..Program_Files.App".
    /// </summary>
    private static string MakeFolderNameFrom( string name )
    {
      var result = new StringBuilder( name );
      for( int i = 0; i < result.Length; ++i )
      {
        // Characters below 31 become underscores; the switch then maps separators to dots and
        // characters invalid in names to underscores.
        if( result[ i ] < 31 )
          result[ i ] = '_';
        switch( result[ i ] )
        {
        case ':': case '\\': case '/':
          result[ i ] = '.';
          continue;
        case ' ': case '"': case '%': case '\'': case '*': case '<': 
        case '>': case '?': case '^': case '|':
          result[ i ] = '_';
          continue;
        }
      }
      const int maximumLength = 100;
      // Leading and trailing underscores are trimmed and only the last 100 characters are kept,
      // since the end of a path tells files apart best.
      string folderName = result.ToString().Trim( '_' );
      if( folderName.Length > maximumLength )
        folderName = folderName.Substring( folderName.Length - maximumLength );
      return folderName.Length == 0 ? "42" : folderName;
    }

    /// <summary>
    /// Returns an owned named mutex, or null when it cannot be taken within ten seconds or creation
    /// throws; the caller must release and dispose it.
    /// </summary>
    private static Mutex AquireFileMutex( string name, out byte[] securityInBytes )
    {
      bool createdNew;
      var security = new System.Security.AccessControl.MutexSecurity();
      foreach( var sid in new[] {
        WellKnownSidType.CreatorOwnerSid,
        WellKnownSidType.BuiltinAdministratorsSid,
        WellKnownSidType.LocalSystemSid,
        WellKnownSidType.LocalServiceSid,
        WellKnownSidType.NetworkServiceSid,
      } )
      {
        var ntsid = new SecurityIdentifier( sid, null );
        security.AddAccessRule( new MutexAccessRule( ntsid, System.Security.AccessControl.MutexRights.FullControl, AccessControlType.Allow ) );
      }
      // The descriptor bytes are produced before the mutex is created, so the out value is set
      // even when null is returned.
      securityInBytes = security.GetSecurityDescriptorBinaryForm();
      try
      {
        // The Local\ prefix scopes the name to the current session, so processes in that session
        // loading the same file share one mutex.
        var mutex = new Mutex( false, @"Local\" + name, out createdNew, security );
        if( mutex.WaitOne( 10000 ) )
          return mutex;
        mutex.Close();
      }
      catch
      { }
      return null;
    }

    /// <summary>
    /// Loads an assembly from a private copy in the temporary folder, so the original file is not
    /// kept locked, falling back to loading in place whenever copying is not possible.
    /// </summary>
    private static Assembly TryLoadByImport( string originalBasePath, string filename )
    {
      try
      {
        filename = Path.GetFullPath( filename );
      }
      catch
      {
        m_loadedByFileImport[ filename ] = null;
        return null;
      }
      Assembly result;
      // A cached entry, including a cached null, is returned without touching the disk again.
      if( m_loadedByFileImport.TryGetValue( filename, out result ) )
        return result;

      if( !m_temporaryFolderSeeked )
      {
        m_temporaryFolderSeeked = true;
        try
        {
          // The folder name is derived from the entry assembly's folder, so different
          // installations get separate copy folders under the temp path.
          string temporaryFolder = MakeFolderNameFrom( Path.GetFullPath( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ) ) );
          temporaryFolder = Path.GetFullPath( Path.Combine( Path.GetTempPath(), temporaryFolder ) );
          // Create such a folder if missing!
          Directory.CreateDirectory( temporaryFolder );
          m_temporaryFolder = temporaryFolder;
        }
        catch
        { }
      }

      if( m_temporaryFolder == null )
        return TryLoadByImportNoCopy( filename );

      string directory = null;
      try
      {
        directory = Path.GetDirectoryName( filename );
      }
      catch
      {
        return TryLoadByImportNoCopy( filename );
      }
      // A file already in the temporary folder is a copy; a file in the original base path, or
      // anywhere when no base path is known, is a source to copy; anything else is loaded in
      // place.
      bool nonBaseCopy = false;
      bool baseCopy = false;
      if( string.Equals( directory, m_temporaryFolder, StringComparison.InvariantCultureIgnoreCase ) )
      {
        nonBaseCopy = true;
      }
      else if( originalBasePath == null || string.Equals( directory, originalBasePath, StringComparison.InvariantCultureIgnoreCase ) )
      {
        baseCopy = true;
      }
      if( !baseCopy && !nonBaseCopy )
        return TryLoadByImportNoCopy( filename );

      // A copy is loaded under its own mutex so it is not read while another process is rewriting
      // it.
      if( nonBaseCopy )
      {
        // do a permission-less and thus always lockable mutex
        byte[] securityBytes;
        using( var mutex = AquireFileMutex( MakeFolderNameFrom( filename ), out securityBytes ) )
        {
          result = TryLoadByImportNoCopy( filename );
          if( mutex != null )
            mutex.ReleaseMutex();
        }
        if( result != null || originalBasePath == null )
          return result;
        // If the copy fails to load, the same file name is retried from the original base path,
        // which recreates the copy; the outcome is cached under the copy's path too.
        result = TryLoadByImport( originalBasePath, Path.Combine( originalBasePath, Path.GetFileName( filename ) ) );
        m_loadedByFileImport[ filename ] = result;
        return result;
      }

      // A missing source is cached as null so later resolve requests give up at once.
      bool exists = false;
      try
      {
        exists = File.Exists( filename );
      }
      catch
      { }
      if( !exists )
      {
        m_loadedByFileImport[ filename ] = null;
        return null;
      }

      string temporaryFilename = Path.Combine( m_temporaryFolder, Path.GetFileName( filename ) );

      // do a permission-less and thus always lockable mutex
      byte[] firstSecurityBytes;
      // The mutex is named after the copy's path, so every process writing that copy is serialised
      // on it.
      using( var mutex = AquireFileMutex( MakeFolderNameFrom( temporaryFilename ), out firstSecurityBytes ) )
      {
        // Without the mutex the original is loaded directly and, unlike other paths, the outcome
        // is not cached.
        if( mutex == null )
        {
          try
          {
            return Assembly.LoadFrom( filename );
          }
          catch
          {
            return null;
          }
        }

        // The mutex is released on every way out, so other processes waiting for it go on.
        try
        {
          // CREATE_ALWAYS with no sharing truncates any earlier copy and stops others opening it
          // until the write is done.
          var handle = CreateFileW( temporaryFilename, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_NONE, IntPtr.Zero, CREATE_ALWAYS, FILE_FLAGS_NONE, IntPtr.Zero );
          if( handle == new IntPtr( -1 ) )
          {
            // A sharing violation means the copy is open elsewhere, for example loaded by another
            // process, so that existing copy is loaded instead of rewriting it.
            if( Marshal.GetLastWin32Error() == ERROR_SHARING_VIOLATION )
              return TryLoadByImportNoCopy( temporaryFilename );
            return TryLoadByImportNoCopy( filename );
          }
          byte[] content = null;
          try
          {
            content = File.ReadAllBytes( filename );
          }
          catch
          {
            // A source that cannot be read is cached as a failure under both paths, and the partly
            // created copy is removed.
            m_loadedByFileImport[ filename ] = null;
            CloseHandle( handle );
            try
            {
              File.Delete( temporaryFilename );
            }
            catch
            { }
            m_loadedByFileImport[ temporaryFilename ] = null;
            return null;
          }
          try
          {
            // The SafeFileHandle owns the native handle, so disposing the stream closes it before
            // the copy is loaded.
            using( var io = new FileStream( new SafeFileHandle( handle, true ), FileAccess.Write ) )
              io.Write( content, 0, content.Length );
            // TryLoadByImportNoCopy caches under the copy's path; a success is also cached under
            // the source path so later requests skip the copy.
            result = TryLoadByImportNoCopy( temporaryFilename );
            if( result != null )
              m_loadedByFileImport[ filename ] = result;
            return result;
          }
          catch
          {
          }
        }
        finally
        {
          mutex.ReleaseMutex();
        }
      }
      // Reached when writing or loading the copy threw; the source is then loaded in place.
      return TryLoadByImportNoCopy( filename );
    }

    /// <summary>
    /// Maps a resolve request to a file simple-name.dll in basePath, or next to this assembly, and
    /// loads it only if it exists; any exception yields null.
    /// </summary>
    private static Assembly CurrentDomain_AssemblyResolve( string originalBasePath, string basePath, ResolveEventArgs args )
    {
      string filename = args.Name;
      if( filename == null )
        return null;
      int firstComma = filename.IndexOf( ',' );
      if( firstComma > 0 )
        filename = filename.Substring( 0, firstComma );
      filename += ".dll";
      try
      {
        if( basePath == null )
        {
          try
          {
            basePath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
          }
          catch
          { }
        }
        if( basePath != null )
          filename = Path.Combine( basePath, filename );
        if( File.Exists( filename ) )
        {
          // In import mode the copy-based load is tried first, with plain LoadFrom as the
          // fallback.
          if( m_loadByFileImport )
          {
            var result = TryLoadByImport( originalBasePath, filename );
            if( result != null )
              return result;
          }
          return Assembly.LoadFrom( filename );
        }
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// The instance handler treats m_basePath as the copy source and searches the folder of the
    /// first loaded core assembly when no base path was given.
    /// </summary>
    private Assembly CurrentDomain_AssemblyResolve( object sender, ResolveEventArgs args )
    {
      return CurrentDomain_AssemblyResolve( m_basePath, m_basePath ?? m_firstAssemblyFolder, args );
    }

    /// <summary>
    /// Used during ProbeFor; with no base path, files next to this assembly are searched and any
    /// folder other than the temporary one counts as a copy source.
    /// </summary>
    private static Assembly CurrentDomain_AssemblyResolveStatic( object sender, ResolveEventArgs args )
    {
      return CurrentDomain_AssemblyResolve( null, null, args );
    }

    /// <summary>
    /// Shared by all instances; set by Load(AssemblyName[]) and read by the resolve handlers.
    /// </summary>
    private static bool m_loadByFileImport = false;

    /// <summary>
    /// Tries candidates in list order, newest first for GAC, and returns the names of the first set
    /// that passes; AssemblyName is serializable, so the result can cross back from the probe
    /// domain.
    /// </summary>
    private AssemblyName[] TestForUseability()
    {
      var candidates = ListAssembliesForTest();
      foreach( var candidate in candidates )
      {
        var result = TestForUseability( candidate );
        if( result != null )
          return result.Select( n => n.GetName() ).ToArray();
      }
      return null;
    }

    /// <summary>
    /// Loads one assembly for execution; the first argument is a simple name and the second the
    /// full name found while probing. Null is returned unless exactly one assembly matched.
    /// </summary>
    private Assembly Load( string filename, AssemblyName assemblyName )
    {
      var result = new List<Assembly>();
      switch( m_lookup )
      {
      case Lookup.ByLoad:
        try
        {
          result.Add( Assembly.Load( filename ) );
        }
        catch
        { }
        break;
      case Lookup.ByAppDomain:
        foreach( var assembly in AppDomain.CurrentDomain.GetAssemblies() )
        {
          var name = assembly.GetName();
          // For ByAppDomain both code base and full name must match, so a same-named assembly
          // loaded from another location is not taken.
          if( name.CodeBase.Equals( assemblyName.CodeBase, StringComparison.InvariantCultureIgnoreCase ) &&
            name.FullName.Equals( assemblyName.FullName, StringComparison.InvariantCultureIgnoreCase ) )
          {
            result.Add( assembly );
          }
        }
        break;
      case Lookup.ByGac:
        result.Add( Assembly.Load( assemblyName ) );
        break;
      case Lookup.ByFile:
      default:
        {
          string path = Path.GetFullPath( Path.Combine( m_basePath, filename + ".dll" ) );
          Assembly direct = null;
          if( m_loadByFileImport )
            direct = TryLoadByImport( m_basePath, path );
          if( direct == null )
            direct = Assembly.LoadFrom( path );
          result.Add( direct );
          break;
        }
      }
      return result.Count == 1 ? result[ 0 ] : null;
    }

    /// <summary>
    /// Loads the probed names for real; names must be in the order TestForUseability returned them.
    /// </summary>
    private void Load( AssemblyName[] names )
    {
      // Copy-based loading is used only when CommonCore is loaded from files.
      m_loadByFileImport = m_lookup == Lookup.ByFile && m_system == WrapperSystem.CommonCore;
      if( m_lookup == Lookup.ByFile || m_lookup == Lookup.ByLoad )
      {
        // m_permanentLoadedArmed keeps the handler from being attached twice when an earlier call
        // left it attached.
        if( !m_permanentLoadedArmed || WrapperBase.NotWritingRawfiles )
        {
          m_permanentLoadedArmed = true;
          AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }
      }
      // The handler is detached in finally, so a load that throws leaves none behind.
      try
      {
        switch( m_system )
        {
        case WrapperSystem.CommonCore:
          {
            var coreAssembly = Load( AssemblyHelper.NwDataName, names[ 0 ] );
            // A core assembly outside the GAC supplies the fallback search folder for later
            // resolve requests when no base path is set.
            if( !coreAssembly.GlobalAssemblyCache )
            {
              try
              {
                m_firstAssemblyFolder = Path.GetDirectoryName( coreAssembly.Location );
              }
              catch
              { }
            }
            var writerAssembly = Load( GetStandardAssemblyName( m_system ), names[ 1 ] );
            var readerAssembly = Load( AssemblyHelper.NwReaderName, names[ 2 ] );

            // The published assemblies are assigned only after this check, so if it throws,
            // AssemblyHelper keeps its previous values.
            CommonCore.LoadCheck.Execute( coreAssembly, writerAssembly, readerAssembly );

            AssemblyHelper.NwDataAssembly = coreAssembly;
            AssemblyHelper.NwWriterAssembly = writerAssembly;
            AssemblyHelper.NwReaderAssembly = readerAssembly;

            break;
          }
          // Foundations Version of code
        case WrapperSystem.Foundation:
          {
            var ioAssembly = Load( GetStandardAssemblyName( m_system ), names[ 0 ] );

            IO.LoadCheck.Execute( ioAssembly );

            AssemblyHelper.IoAssembly = ioAssembly;

            break;
          }
        }
      }
      finally
      {
        // The handler is detached only when WrapperBase.NotWritingRawfiles is true; otherwise it
        // stays attached and m_permanentLoadedArmed records that.
        if( m_lookup == Lookup.ByFile || m_lookup == Lookup.ByLoad )
        {
          if( WrapperBase.NotWritingRawfiles )
          {
            m_permanentLoadedArmed = false;
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
          }
        }
      }
    }

    /// <summary>
    /// Returns the names of a usable assembly set, or null when nothing passes or any step throws.
    /// </summary>
    internal static AssemblyName[] ProbeFor( WrapperSystem system, Lookup lookup, string basePath )
    {
      try
      {
        // A missing primary file means there is nothing to probe, so no AppDomain is created.
        if( lookup == Lookup.ByFile )
        {
          string name = GetStandardAssemblyName( system );
          if( !File.Exists( Path.Combine( basePath, name + ".dll" ) ) )
            return null;
        }

        // Assemblies already loaded cannot be inspected from another domain, so this lookup is
        // probed in place.
        if( lookup == Lookup.ByAppDomain )
        {
          var loader = new ProbingLoader();
          loader.Set( system, lookup, basePath );
          return loader.TestForUseability();
        }

        var current = Assembly.GetExecutingAssembly();
        var type = typeof( ProbingLoader );
        var executing = current.FullName;
        var typeName = type.FullName;

        AppDomain newDomain = null;
        try
        {
          var setup = new AppDomainSetup();
          // For GAC-hosted code or loading by name, the probe domain probes the same folders as
          // the current one; otherwise it uses this assembly's folder.
          if( current.GlobalAssemblyCache || lookup == Lookup.ByLoad )
          {
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.PrivateBinPath = AppDomain.CurrentDomain.RelativeSearchPath;
          }
          else
          {
            setup.ApplicationBase = Path.GetDirectoryName( current.Location );
            setup.PrivateBinPath = @"";
          }
          var evidence = AppDomain.CurrentDomain.Evidence;
          setup.ShadowCopyFiles = AppDomain.CurrentDomain.ShadowCopyFiles.ToString();
          var unrestricted = new System.Security.PermissionSet( System.Security.Permissions.PermissionState.Unrestricted );
          var strongTrustedSnk = current.Evidence.OfType<System.Security.Policy.StrongName>().FirstOrDefault();
          // The probe domain gets the current evidence and unrestricted permissions, with this
          // assembly's strong name, when it has one, listed as fully trusted.
          newDomain = AppDomain.CreateDomain( "IoWrapperProbe", evidence, setup, unrestricted, strongTrustedSnk );
          newDomain.Load( current.GetName() );
          // Attached while the probe domain is created and called, so assemblies this domain is
          // asked for meanwhile are looked up next to this assembly.
          AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolveStatic;

          var loader = ( ProbingLoader )newDomain.CreateInstanceAndUnwrap( executing, typeName );
          loader.Set( system, lookup, basePath );
          return loader.TestForUseability();
        }
        finally
        {
          AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolveStatic;
          // Unloading the probe domain discards every reflection-only assembly it loaded.
          AppDomain.Unload( newDomain );
        }
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// Runs the real load with a new loader in the current domain using the same system, lookup and
    /// base path as the probe.
    /// </summary>
    internal static void Load( WrapperSystem system, Lookup lookup, string basePath, AssemblyName[] names )
    {
      var loader = new ProbingLoader();
      loader.Set( system, lookup, basePath );
      loader.Load( names );
    }

    /// <summary>
    /// True while the instance AssemblyResolve handler has been left attached by Load.
    /// </summary>
    static bool m_permanentLoadedArmed = false;
  };
}
