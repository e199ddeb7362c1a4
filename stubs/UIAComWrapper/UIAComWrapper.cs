// Stand-in for UIAComWrapper, the UI Automation client library (a Windows service): the members
// that the plugins call, over an element tree per window handle that the environment file
// describes ("windows": each window's handle and its "element" tree) or a test builds.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UIAComWrapper
{
    public sealed class ControlType
    {
        static readonly ConcurrentDictionary<string, ControlType> byName = new ConcurrentDictionary<string, ControlType>(StringComparer.OrdinalIgnoreCase);

        public static readonly ControlType Pane = Get("Pane");
        public static readonly ControlType Group = Get("Group");
        public static readonly ControlType Edit = Get("Edit");
        public static readonly ControlType Button = Get("Button");

        ControlType() { }

        /// <summary>The one control type of that name.</summary>
        public static ControlType Get(string name) => byName.GetOrAdd(name, n => new ControlType());
    }

    public sealed class AutomationPattern
    {
        internal AutomationPattern() { }
    }

    public struct AutomationElementInformation
    {
        public string Name { get; internal set; }
        public bool IsEnabled { get; internal set; }
        public ControlType ControlType { get; internal set; }
    }

    public class AutomationElement
    {
        static readonly ConcurrentDictionary<IntPtr, AutomationElement> windows = new ConcurrentDictionary<IntPtr, AutomationElement>();
        readonly Dictionary<AutomationPattern, object> patterns = new Dictionary<AutomationPattern, object>();
        readonly List<AutomationElement> children = new List<AutomationElement>();
        AutomationElement parent;

        /// <summary>An element of the stand-in tree; it supports the LegacyIAccessible pattern, and the Value pattern when a value is given.</summary>
        public AutomationElement(ControlType controlType, string name, bool isEnabled = true, string value = null,
            string description = "", string defaultAction = "", params AutomationElement[] children)
        {
            Current = new AutomationElementInformation { ControlType = controlType, Name = name, IsEnabled = isEnabled };
            patterns[LegacyIAccessiblePattern.Pattern] = new LegacyIAccessiblePattern(description, defaultAction);
            if (value != null)
                patterns[ValuePattern.Pattern] = new ValuePattern(value);
            foreach (var child in children)
            {
                child.parent = this;
                this.children.Add(child);
            }
        }

        public AutomationElementInformation Current { get; }

        /// <summary>The window's element, or null when no window has that handle.</summary>
        public static AutomationElement FromHandle(IntPtr hwnd) => windows.GetValueOrDefault(hwnd);

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject) => patterns.TryGetValue(pattern, out patternObject);

        /// <summary>Replaces every window by the environment's "windows" section.</summary>
        public static void LoadWindows(JToken windowsSection)
        {
            windows.Clear();
            foreach (var window in windowsSection ?? new JArray())
                windows[new IntPtr((long)window["handle"])] = Parse(window["element"]);
        }

        static AutomationElement Parse(JToken e) => e == null ? null : new AutomationElement(
            ControlType.Get((string)e["controlType"] ?? "Pane"), (string)e["name"] ?? "", (bool?)e["isEnabled"] ?? true, (string)e["value"],
            (string)e["description"] ?? "", (string)e["defaultAction"] ?? "", (e["children"] ?? new JArray()).Select(Parse).ToArray());

        internal AutomationElement FirstChild => children.FirstOrDefault();

        internal AutomationElement NextSibling
        {
            get
            {
                // A window's element has no parent here, so its next sibling is null; in UI
                // Automation a top-level window's siblings are the other windows.
                if (parent == null)
                    return null;
                var index = parent.children.IndexOf(this);
                return index + 1 < parent.children.Count ? parent.children[index + 1] : null;
            }
        }
    }

    public sealed class TreeWalker
    {
        /// <summary>
        /// UI Automation's control view skips elements that are not controls, but this walker
        /// visits every child.
        /// </summary>
        public static readonly TreeWalker ControlViewWalker = new TreeWalker();

        public AutomationElement GetFirstChild(AutomationElement element) => element.FirstChild;

        public AutomationElement GetNextSibling(AutomationElement element) => element.NextSibling;
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        internal ValuePattern(string value) { Current = new ValuePatternInformation { Value = value }; }

        public ValuePatternInformation Current { get; }

        public struct ValuePatternInformation
        {
            public string Value { get; internal set; }
        }
    }

    public class LegacyIAccessiblePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        internal LegacyIAccessiblePattern(string description, string defaultAction)
        {
            Current = new LegacyIAccessiblePatternInformation { Description = description, DefaultAction = defaultAction };
        }

        public LegacyIAccessiblePatternInformation Current { get; }

        public struct LegacyIAccessiblePatternInformation
        {
            public string Description { get; internal set; }
            public string DefaultAction { get; internal set; }
        }
    }
}
