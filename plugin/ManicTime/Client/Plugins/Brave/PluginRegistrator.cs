using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave;
[Plugin]
public class PluginRegistrator
{
    public PluginRegistrator(IServiceRegistry serviceRegistry, ILoggerFactory loggerFactory)
    {
        serviceRegistry.RegisterInstance<IDocumentRetreiver>(new Brave88UrlRetreiver(loggerFactory));
        serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new BraveApplicationStatusProvider(loggerFactory));
    }
}
