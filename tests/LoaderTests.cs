using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Brimerel.Prometheus.IoWrapper.Tests
{
    /// <summary>
    /// Job 1 and 8: each lookup and setting of WrapperBase.Singleton, with the stand-ins placed
    /// where that lookup looks. Cases that need an entry assembly (the temporary copy through the
    /// kernel32 stand-in), a GAC root or a modal box run in a child process.
    /// </summary>
    public class LoaderTests
    {
        private const string Writer = "BrimerelFisher.CommonCore.RawFileWriter";
        private const string Io = "BrimerelFisher.Foundation.IO_x64";

        /// <summary>
        /// What a caller sees: the wrapper's type and its description, or "null".
        /// </summary>
        private static string[] Read()
        {
            WrapperBase io = WrapperBase.Singleton;
            return io == null ? new[] { "null" } : new[] { io.GetType().Name, io.GetSystemDescription() };
        }

        private static string Described(string folder, string file)
        {
            return Path.Combine(folder, file + ".dll") + "(1.0.0.0)";
        }

        [Fact]
        public void UsesStandInsAlreadyLoadedInTheAppDomain()
        {
            using (var box = new Sandbox())
            {
                string loaded = box.Place("loaded", Sandbox.CommonCore);
                var r = (string[])box.Run(() => LoadThenRead(Path.Combine(Sandbox.Get<string>("root"), "loaded")));
                Assert.Equal(new[] { "CcWrapper", Described(loaded, Writer) }, r);
            }
        }

        private static string[] LoadThenRead(string folder)
        {
            foreach (string dll in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly.LoadFrom(dll);
            }
            return Read();
        }

        /// <summary>
        /// The CommonCore load by file goes through TryLoadByImport: the kernel32 stand-in's
        /// CreateFileW creates the temporary copy (empty: Mono's FileStream refuses a descriptor it
        /// didn't open), and the original is loaded. The named mutex of each copy is released
        /// after it: another thread can take it while the loading thread lives on.
        /// </summary>
        [Theory]
        [InlineData("app/fallback")]
        [InlineData("global/bin")]
        [InlineData("global/bin/Fallback")]
        public void LoadsFromASearchFolder(string folder)
        {
            using (var box = new Sandbox())
            {
                string placed = box.Place(folder, Sandbox.CommonCore);
                box.SetRegistry(Sandbox.SettingsKey, "Global Path", Path.Combine(box.Root, "global"));
                var r = (string[])box.RunProcess(() => ReadListingTemp());
                Assert.Equal(new[] { "CcWrapper", Described(placed, Writer) }, r.Take(2).ToArray());
                Assert.Equal(new[] { "BrimerelFisher.CommonCore.Data.dll 0 True", "BrimerelFisher.CommonCore.RawFileReader.dll 0 True", Writer + ".dll 0 True" }, r.Skip(2).ToArray());
            }
        }

        private static string[] ReadListingTemp()
        {
            string[] read = Read();
            string tmp = Path.Combine(Sandbox.Get<string>("root"), "tmp");
            return read.Concat(Directory.GetFiles(tmp, "*", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => Path.GetFileName(f) + " " + new FileInfo(f).Length + " " + MutexIsFree(f))).ToArray();
        }

        private static bool MutexIsFree(string copy)
        {
            MethodInfo name = typeof(WrapperBase).Assembly.GetType("Brimerel.Prometheus.IoWrapper.ProbingLoader")
                .GetMethod("MakeFolderNameFrom", BindingFlags.NonPublic | BindingFlags.Static);
            bool free = false;
            var other = new System.Threading.Thread(() =>
            {
                using (var mutex = new System.Threading.Mutex(false, @"Local\" + name.Invoke(null, new object[] { copy })))
                {
                    free = mutex.WaitOne(0);
                }
            });
            other.Start();
            other.Join();
            return free;
        }

        /// <summary>
        /// The Foundation stand-in installed by gacutil under a root named by MONO_GAC_PREFIX is
        /// listed by Gac (through the Fusion stand-in) and loaded by the GAC lookup; a load by name
        /// doesn't find it there. (The CommonCore stand-ins in the GAC fail the probe: its
        /// reflection-only load of the writer can't resolve the Data assembly, as no
        /// ReflectionOnlyAssemblyResolve handler is attached for the GAC lookup.)
        /// </summary>
        [Fact]
        public void FindsAndListsAStandInInTheGac()
        {
            using (var box = new Sandbox())
            {
                string dll = Path.Combine(box.Place("package", Sandbox.Foundation), Io + ".dll");
                string prefix = Path.Combine(box.Root, "gac");
                // gacutil's -root is the prefix's lib folder; MONO_GAC_PREFIX names the prefix.
                using (Process gacutil = Process.Start(new ProcessStartInfo("gacutil", "-i \"" + dll + "\" -root \"" + Path.Combine(prefix, "lib") + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    gacutil.StandardOutput.ReadToEnd();
                    gacutil.WaitForExit();
                    Assert.Equal(0, gacutil.ExitCode);
                }
                var r = (string[])box.RunProcess(() => ListGacThenRead(), "MONO_GAC_PREFIX", prefix);
                string token = string.Concat(AssemblyName.GetAssemblyName(dll).GetPublicKeyToken().Select(b => b.ToString("x2")));
                Assert.Equal(new[]
                {
                    Io + "|" + Io + ", Version=1.0.0.0, Culture=neutral, PublicKeyToken=" + token + "|0001000000000000", "1",
                    "IoWrapper", Described(Path.Combine(prefix, "lib", "mono", "gac", Io, "1.0.0.0__" + token), Io)
                }, r);
            }
        }

        private static string[] ListGacThenRead()
        {
            var result = new List<string>();
            using (var gac = new Gac(Io))
            {
                foreach (Gac.IEntry entry in gac)
                {
                    result.Add(entry.Name + "|" + entry.DisplayName + "|" + entry.Version.ToString("X16"));
                    entry.Dispose();
                }
                // A second loop over the same Gac lists the entry again.
                result.Add(gac.Count().ToString());
            }
            result.AddRange(Read());
            return result.ToArray();
        }

        /// <summary>
        /// Each row places CommonCore and Foundation (null: not at all) and sets one registry
        /// value (null: none); the first row is the choice without a setting. A backend found
        /// first but not preferred is kept and loaded only when nothing preferred turns up (the
        /// last row). AssemblyHelper.FoundationVersion reads ProductVersion.
        /// </summary>
        [Theory]
        [InlineData("app/fallback", "app", null, null, "app")]
        [InlineData("app/fallback", "app", "Preferred IoSystem3134", "CommonCore", "app/fallback")]
        [InlineData("app", "app/fallback", "Avoided IoSystem3134", "cc", "app/fallback")]
        [InlineData("app", null, "Preferred IoSystem3134", "foundation.io", "app")]
        public void RegistryPicksOrExcludesABackend(string commonCore, string foundation, string name, string value, string expected)
        {
            using (var box = new Sandbox())
            {
                box.Place(commonCore, Sandbox.CommonCore);
                if (foundation != null)
                    box.Place(foundation, Sandbox.Foundation);
                if (name != null)
                    box.SetRegistry(Sandbox.SettingsKey, name, value);
                box.SetRegistry(@"SOFTWARE\Wow6432Node\Brimerel Scientific\Global", "ProductVersion", "5.0.2");
                var r = (string[])box.Run(() => Read().Concat(new[] { AssemblyHelper.FoundationVersion }).ToArray());
                bool cc = expected == commonCore;
                Assert.Equal(new[] { cc ? "CcWrapper" : "IoWrapper", Described(Path.Combine(box.Root, expected), cc ? Writer : Io), "5.0.2" }, r);
            }
        }

        [Fact]
        public void NotWritingRawfilesSkipsTheEarlyWriteCheck()
        {
            foreach (bool notWriting in new[] { false, true })
            {
                using (var box = new Sandbox())
                {
                    box.Place("app", Sandbox.CommonCore);
                    box.Set("notWriting", notWriting);
                    var r = (string[])box.RunProcess(() => ReadTracingWriters());
                    Assert.Equal(new[] { "CcWrapper", Described(box.App, Writer) }, r.Take(2).ToArray());
                    // The check writes a raw file under the temp path and leaves nothing there.
                    string[] checks = r.Skip(2).Where(line => line.Contains("RawFileWriterFactory.CreateRawFileWriter(")).ToArray();
                    Assert.Equal(notWriting ? 0 : 1, checks.Length);
                    Assert.All(checks, line => Assert.Contains("(" + Path.Combine(box.Root, "tmp", "tmp"), line));
                    Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(box.Root, "tmp")));
                }
            }
        }

        private static string[] ReadTracingWriters()
        {
            WrapperBase.NotWritingRawfiles = Sandbox.Get<bool>("notWriting");
            var text = new StringWriter();
            var listener = new TextWriterTraceListener(text);
            Trace.Listeners.Add(listener);
            string[] read = Read();
            Trace.Flush();
            Trace.Listeners.Remove(listener);
            return read.Concat(text.ToString().Split('\n')).ToArray();
        }

        /// <summary>
        /// The box is closed by a timer that runs inside its modal loop; stand-ins placed after two
        /// failed reads are found by the third.
        /// </summary>
        [Fact]
        public void WithNoBackendShowsTheErrorBoxOnceAndSearchesAgain()
        {
            using (var box = new Sandbox())
            {
                box.Place("later", Sandbox.CommonCore);
                var r = (string[])box.RunProcess(() => ReadThriceClosingBoxes());
                Assert.Equal(new[] { "box: Unable to load an assembly set being able to write RAW files", "null", "null", "CcWrapper", Described(box.App, Writer) }, r);
            }
        }

        private static string[] ReadThriceClosingBoxes()
        {
            var result = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    result.Add("box: " + (text == null ? form.Text : text.GetValue(form)));
                    form.Close();
                    return;
                }
            };
            timer.Start();
            result.AddRange(Read());
            result.AddRange(Read());
            string root = Sandbox.Get<string>("root");
            foreach (string dll in Directory.GetFiles(Path.Combine(root, "later")))
            {
                File.Copy(dll, Path.Combine(root, "app", Path.GetFileName(dll)));
            }
            result.AddRange(Read());
            timer.Stop();
            return result.ToArray();
        }
    }
}
