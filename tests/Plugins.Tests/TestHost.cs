using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;

// The plugins share static state (the running-object table, the host's log): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests
{
    /// <summary>The stand-in host on a fresh data folder, with every plugin created as the host creates them.</summary>
    public static class TestHost
    {
        public static PluginHost Start(JObject environment = null)
        {
            var dir = Path.Combine(Path.GetTempPath(), "plugins-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var host = new PluginHost(environment ?? new JObject(), dir);
            host.LoadPlugins(Assembly.Load("Plugins"));
            return host;
        }

        public static string Answer(this PluginHost host, string retriever, string processName, string title, int? processId = null, int? version = null, nint handle = 0) =>
            host.Document(new ApplicationInfo { ProcessName = processName, WindowTitle = title, ProcessId = processId, ProductMajorPart = version, WindowHandle = handle })
                .Single(line => line.StartsWith(retriever + ": ", StringComparison.Ordinal))
                .Substring(retriever.Length + 2);
    }
}
