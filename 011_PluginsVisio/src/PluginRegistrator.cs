namespace Plugins.Visio
{
  using Oblatix.ManicTime.Shared.Plugins;
  using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

  [Plugin]
  public class PluginRegistrator
  {
    public PluginRegistrator(IServiceRegistry serviceRegistry)
    {
      serviceRegistry.RegisterInstance<IDocumentRetreiver>(new VisioRetriever());
    }
  }
}
