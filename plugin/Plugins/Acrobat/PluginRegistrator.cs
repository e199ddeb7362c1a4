// ReSharper disable once CheckNamespace

namespace Plugins.Acrobat;

using Finkit.ManicTime.Shared.Plugins;

using JetBrains.Annotations;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

/// <summary>
/// Carries no state; its only work is done in the constructor.
/// </summary>
[UsedImplicitly]
[Plugin]
public class PluginRegistrator
{
    public PluginRegistrator(IServiceRegistry serviceRegistry)
    {
        // Registers one AcrobatRetreiver object, created here, as the IDocumentRetreiver
        // implementation.
        serviceRegistry.RegisterInstance<IDocumentRetreiver>(new AcrobatRetreiver());
    }
}
