// Host stand-in: the host's LRU cache (entries dropped past their expiration) and its URL helper.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Finkit.ManicTime.Shared
{
    /// <summary>A thread-safe cache whose entries are dropped once older than the expiration.</summary>
    public class LruCache<TKey, TValue>
    {
        readonly Dictionary<TKey, (TValue Value, DateTime Added)> entries = new Dictionary<TKey, (TValue, DateTime)>();
        readonly TimeSpan? expiration;

        /// <summary>Only the expiration is used: the callers pass null (no limit) or false for the rest.</summary>
        public LruCache(int? capacity, TimeSpan? expiration, object option3, object option4, object option5, bool option6)
        {
            this.expiration = expiration;
        }

        /// <summary>The value under the key, or the default when there is none, it has expired or the key is null.</summary>
        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (entries)
            {
                if (!entries.TryGetValue(key, out var entry))
                    return default;
                if (expiration.HasValue && DateTime.UtcNow - entry.Added > expiration.Value)
                {
                    entries.Remove(key);
                    return default;
                }
                return entry.Value;
            }
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (entries)
                    entries[key] = (value, DateTime.UtcNow);
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UrlHelper
    {
        static readonly Regex AbsoluteUrl = new Regex(@"[a-zA-Z][a-zA-Z0-9+.-]*://\S+");

        /// <summary>The first absolute URL in the text, or null.</summary>
        public static Uri ExtractUrl(string text)
        {
            var match = text == null ? null : AbsoluteUrl.Match(text);
            return match != null && match.Success && Uri.TryCreate(match.Value, UriKind.Absolute, out var uri) ? uri : null;
        }
    }
}
