using Oblatix.ManicTime.Shared.Plugins;

namespace ManicTime.Client.Plugins.Brave;
[Plugin]
public class PluginRegistrator
{
}
