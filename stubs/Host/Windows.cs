// Host stand-in: the host's Win32 window functions, answering from the windows that the
// environment file describes ("windows": each window's handle and its "text").
using System;
using System.Collections.Concurrent;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Tracker.Win
{
    public static class WindowsFunctions
    {
        static readonly ConcurrentDictionary<IntPtr, string> texts = new ConcurrentDictionary<IntPtr, string>();

        /// <summary>Replaces every window by the environment's "windows" section.</summary>
        public static void LoadWindows(JToken windows)
        {
            texts.Clear();
            foreach (var window in windows ?? new JArray())
                texts[new IntPtr((long)window["handle"])] = (string)window["text"] ?? "";
        }

        /// <summary>The length of the window's text; 0 when there is no such window.</summary>
        public static int GetWindowTextLength(IntPtr hWnd) => texts.TryGetValue(hWnd, out var text) ? text.Length : 0;

        /// <summary>Copies at most maxCount - 1 characters of the window's text and returns how many it copied.</summary>
        public static int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount)
        {
            lpString.Clear();
            if (!texts.TryGetValue(hWnd, out var text) || nMaxCount <= 0)
                return 0;
            lpString.Append(text, 0, Math.Min(text.Length, nMaxCount - 1));
            return lpString.Length;
        }
    }
}
