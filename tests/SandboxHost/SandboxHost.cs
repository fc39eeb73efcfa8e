using System.IO;
using System.Reflection;

/// <summary>
/// Child process of a Sandbox: loads the tests assembly beside it and runs Sandbox.Child(root).
/// </summary>
internal static class SandboxHost
{
    private static void Main(string[] args)
    {
        string tests = Path.Combine(Path.GetDirectoryName(typeof(SandboxHost).Assembly.Location), "Brimerel.Prometheus.IoWrapper.Tests.dll");
        Assembly.LoadFrom(tests).GetType("Brimerel.Prometheus.IoWrapper.Tests.Sandbox")
            .GetMethod("Child", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args[0] });
    }
}
