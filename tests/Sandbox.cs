using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using Xunit;

// Tests change the process environment (MONO_REGISTRY_PATH), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimerel.Prometheus.IoWrapper.Tests
{
    /// <summary>
    /// A fresh AppDomain over a temporary folder, so that each test reads WrapperBase.Singleton
    /// for the first time, with only the stand-ins it placed and its own registry (Mono keeps the
    /// registry in files under MONO_REGISTRY_PATH).
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        public const string CommonCore = "BrimerelFisher.CommonCore.";
        public const string Foundation = "BrimerelFisher.Foundation.";
        public const string SettingsKey = @"SOFTWARE\Wow6432Node\Brimerel Exactive";

        /// <summary>
        /// The build's output folder (xunit runs a shadow copy of the tests elsewhere).
        /// </summary>
        public static readonly string TestBin = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);

        public readonly string Root = Path.Combine(Path.GetTempPath(), "iowrapper-" + Guid.NewGuid().ToString("N"));

        private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();
        private readonly List<string[]> m_registry = new List<string[]>();

        /// <summary>
        /// The program's folder: the library and the tests, without stand-ins.
        /// </summary>
        public string App { get { return Path.Combine(Root, "app"); } }

        public Sandbox()
        {
            Directory.CreateDirectory(App);
            foreach (string dll in Directory.GetFiles(TestBin, "*.dll"))
            {
                File.Copy(dll, Path.Combine(App, Path.GetFileName(dll)));
            }
            // The native stand-ins for kernel32 and Fusion.dll go beside the library.
            foreach (string so in Directory.GetFiles(TestBin, "*.so"))
            {
                File.Copy(so, Path.Combine(App, Path.GetFileName(so)));
            }
        }

        /// <summary>
        /// Copies the built stand-ins whose names start with prefix into folder (under Root).
        /// </summary>
        public string Place(string folder, string prefix)
        {
            string target = Path.Combine(Root, folder);
            Directory.CreateDirectory(target);
            foreach (string dll in Directory.GetFiles(Path.Combine(TestBin, "standins"), prefix + "*.dll"))
            {
                File.Copy(dll, Path.Combine(target, Path.GetFileName(dll)), true);
            }
            return target;
        }

        public void Set(string name, object value)
        {
            m_data[name] = value;
        }

        /// <summary>
        /// A value under HKEY_LOCAL_MACHINE, written in the sandbox before the body runs.
        /// </summary>
        public void SetRegistry(string key, string name, string value)
        {
            m_registry.Add(new[] { key, name, value });
        }

        /// <summary>
        /// Inside the body: a value given with Set, or the sandbox's root folder under "root".
        /// </summary>
        public static T Get<T>(string name)
        {
            return (T)AppDomain.CurrentDomain.GetData(name);
        }

        /// <summary>
        /// Runs body in a new AppDomain based in App. The body must capture nothing: it gets its
        /// input through Get and returns something serializable.
        /// </summary>
        public object Run(Func<object> body)
        {
            string registryPath = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            AppDomain domain = AppDomain.CreateDomain("sandbox", null, new AppDomainSetup { ApplicationBase = App });
            try
            {
                foreach (var pair in m_data)
                {
                    domain.SetData(pair.Key, pair.Value);
                }
                domain.SetData("root", Root);
                domain.SetData("sandbox.registry", m_registry.ToArray());
                domain.SetData("sandbox.body", body);
                domain.DoCallBack(Invoke);
                return domain.GetData("sandbox.result");
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            }
        }

        /// <summary>
        /// Runs body like Run, but in a child `mono` process started from App (SandboxHost.exe, so
        /// that there is an entry assembly), with its temp folder in Root/tmp and the environment
        /// variables given as name, value pairs: for what an AppDomain can't give, such as a GAC
        /// root (Mono reads MONO_GAC_PREFIX at start-up) or a modal box.
        /// </summary>
        public object RunProcess(Func<object> body, params string[] environment)
        {
            File.Copy(Path.Combine(TestBin, "SandboxHost.exe"), Path.Combine(App, "SandboxHost.exe"), true);
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            var data = new Dictionary<string, object>(m_data);
            data["sandbox.registry"] = m_registry.ToArray();
            data["sandbox.body"] = new[] { body.Method.DeclaringType.AssemblyQualifiedName, body.Method.Name };
            using (Stream input = File.Create(Path.Combine(Root, "sandbox.in")))
            {
                new BinaryFormatter().Serialize(input, data);
            }
            var start = new ProcessStartInfo("mono", "SandboxHost.exe \"" + Root + "\"") { WorkingDirectory = App, UseShellExecute = false, RedirectStandardError = true };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            for (int i = 0; i + 1 < environment.Length; i += 2)
            {
                start.EnvironmentVariables[environment[i]] = environment[i + 1];
            }
            using (Process child = Process.Start(start))
            {
                // A box left open (no backend found) would block the child for good.
                var error = child.StandardError.ReadToEndAsync();
                if (!child.WaitForExit(120000))
                {
                    child.Kill();
                    throw new TimeoutException("sandbox process still running after 2 minutes");
                }
                if (child.ExitCode != 0)
                {
                    throw new InvalidOperationException("sandbox process exited with " + child.ExitCode + ": " + error.Result);
                }
            }
            using (Stream output = File.OpenRead(Path.Combine(Root, "sandbox.out")))
            {
                return new BinaryFormatter().Deserialize(output);
            }
        }

        /// <summary>
        /// The child process's side of RunProcess, called by SandboxHost.exe.
        /// </summary>
        private static void Child(string root)
        {
            Dictionary<string, object> data;
            using (Stream input = File.OpenRead(Path.Combine(root, "sandbox.in")))
            {
                data = (Dictionary<string, object>)new BinaryFormatter().Deserialize(input);
            }
            foreach (var pair in data)
            {
                AppDomain.CurrentDomain.SetData(pair.Key, pair.Value);
            }
            AppDomain.CurrentDomain.SetData("root", root);
            string[] body = (string[])data["sandbox.body"];
            MethodInfo method = Type.GetType(body[0], true).GetMethod(body[1], BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType, true);
            AppDomain.CurrentDomain.SetData("sandbox.body", Delegate.CreateDelegate(typeof(Func<object>), target, method));
            Invoke();
            using (Stream output = File.Create(Path.Combine(root, "sandbox.out")))
            {
                new BinaryFormatter().Serialize(output, AppDomain.CurrentDomain.GetData("sandbox.result"));
            }
        }

        private static void Invoke()
        {
            foreach (string[] value in Get<string[][]>("sandbox.registry"))
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(value[0]))
                {
                    key.SetValue(value[1], value[2]);
                }
            }
            AppDomain.CurrentDomain.SetData("sandbox.result", Get<Func<object>>("sandbox.body")());
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
