using UIAComWrapper;

namespace Plugins.Common;

public static class AutomationElementExtensions
{
    /// <summary>The element's pattern, or null when it does not support it.</summary>
    public static T TryExtractPattern<T>(this AutomationElement element, AutomationPattern pattern) where T : class =>
        element.TryGetCurrentPattern(pattern, out var value) ? value as T : null;
}
