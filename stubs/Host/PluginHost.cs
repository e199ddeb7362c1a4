// Host stand-in: the plain host. It reads the environment file, fills the container, creates
// every [Plugin] class of an assembly through the object builder and answers the tracker's questions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Client
{
    public class PluginHost
    {
        public PluginHost(JObject environment, string baseDir)
        {
            Environment = environment;
            BaseDir = baseDir;
            DataDir = Path.GetFullPath(Path.Combine(baseDir, (string)environment["dataDir"] ?? "data"));
            Directory.CreateDirectory(DataDir);
            var settings = (environment["settings"] as JObject)?.Properties().ToDictionary(p => p.Name, p => p.Value)
                           ?? new Dictionary<string, JToken>();
            Settings = new GlobalAppSettings(DataDir, settings);
            Container.RegisterInstance(Settings);
            Container.RegisterInstance(LoggerFactory.Create(b => b.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace)));
            global::ManicTime.Client.Tracker.Win.WindowsFunctions.LoadWindows(environment["windows"]);
        }

        /// <summary>The host for an environment file; relative paths in it are taken from its folder.</summary>
        public static PluginHost FromFile(string path) =>
            new PluginHost(JObject.Parse(File.ReadAllText(path)), Path.GetDirectoryName(Path.GetFullPath(path)));

        public JObject Environment { get; }
        public string BaseDir { get; }
        public string DataDir { get; }
        public GlobalAppSettings Settings { get; }
        public Container Container { get; } = new Container();
        public List<(Type Type, PluginContext Context, object Instance)> Plugins { get; } = new List<(Type, PluginContext, object)>();

        /// <summary>Creates every [Plugin] class of the assembly, each with its own PluginContext.</summary>
        public void LoadPlugins(Assembly assembly)
        {
            var assemblyDir = Path.GetDirectoryName(assembly.Location);
            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<PluginAttribute>() != null).OrderBy(t => t.FullName))
            {
                var name = type.Namespace ?? type.Name;
                var context = new PluginContext(new PluginSpec(name), Path.Combine(DataDir, "Plugins", name), assemblyDir);
                Directory.CreateDirectory(context.ContentDir);
                try
                {
                    Plugins.Add((type, context, Container.Resolve(type, new object[] { context })));
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                    Plugins.Add((type, context, null));
                }
            }
        }

        /// <summary>What the plugins registered, a line a service.</summary>
        public IEnumerable<string> Describe()
        {
            foreach (var retriever in Ordered(Container.GetAllInstances<IDocumentRetreiver>()))
                yield return "document retriever: " + retriever.GetType().FullName;
            foreach (var provider in Container.GetAllInstances<IApplicationStatusProvider>())
                yield return "status provider: " + provider.GetType().FullName;
        }

        /// <summary>Every document retriever's answer, in CallOrder.</summary>
        public IEnumerable<string> Document(ApplicationInfo application)
        {
            foreach (var retriever in Ordered(Container.GetAllInstances<IDocumentRetreiver>()))
            {
                string line;
                try
                {
                    var document = retriever.GetDocument(application);
                    line = document == null ? "none" : $"{document.DocumentType} | {document.DocumentGroupName} | {document.DocumentName}";
                }
                catch (Exception e)
                {
                    line = $"error {e.GetType().Name}: {e.Message}";
                }
                yield return $"{retriever.GetType().Name}: {line}";
            }
        }

        /// <summary>Every status provider's answer.</summary>
        public IEnumerable<string> Status(ActiveProcess process, nint windowHandle)
        {
            foreach (var provider in Container.GetAllInstances<IApplicationStatusProvider>())
            {
                string line;
                try
                {
                    line = provider.GetApplicationStatus(process, windowHandle)?.ToString() ?? "none";
                }
                catch (Exception e)
                {
                    line = $"error {e.GetType().Name}: {e.Message}";
                }
                yield return $"{provider.GetType().Name}: {line}";
            }
        }

        static IEnumerable<IDocumentRetreiver> Ordered(IEnumerable<IDocumentRetreiver> retrievers) =>
            retrievers.OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);
    }
}
