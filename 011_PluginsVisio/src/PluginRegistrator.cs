namespace Plugins.Visio
{
  // One class with 009_Plugins' PluginRegistrator, whose constructor registers VisioRetriever too.
  public partial class PluginRegistrator
  {
  }
}
