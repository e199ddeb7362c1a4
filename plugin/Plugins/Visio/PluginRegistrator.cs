/*
 * Registers the Microsoft Project and Visio retrievers with the service registry as
 * IDocumentRetreiver instances when the plugin is constructed.
 */
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.MsProject;

namespace Plugins.Visio
{
	[Plugin]
	public class PluginRegistrator
	{
		public PluginRegistrator(IServiceRegistry serviceRegistry)
		{
			serviceRegistry.RegisterInstance<IDocumentRetreiver>(new MsProjectRetriever());
			serviceRegistry.RegisterInstance<IDocumentRetreiver>(new VisioRetriever());
		}
	}
}
