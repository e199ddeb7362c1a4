using System;
using System.Globalization;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>The Office 365 sign-in that the calendar service uses: shared by the timelines, the wizard and the sign-in.</summary>
    public class Office365Credentials
    {
        /// <summary>
        /// This format is always recorded by SetGlobalCredentials.
        /// </summary>
        private const string CacheFormat = "MsalV3";

        public string AccessToken { get; private set; }

        public DateTime ValidUntilUtc { get; private set; }

        public byte[] SerializedTokenCache { get; private set; }

        public string SerializedTokenCacheFormat { get; private set; }

        /// <summary>
        /// caller is used only in the log line.
        /// </summary>
        public void SetGlobalCredentials(AuthenticationResult result, byte[] serializedCache, string caller)
        {
            AccessToken = result.AccessToken;
            ValidUntilUtc = result.ExpiresOn.UtcDateTime;
            SerializedTokenCache = serializedCache;
            SerializedTokenCacheFormat = CacheFormat;
            ApplicationLog.WriteInfo("Office 365 credentials set by {0}, valid until {1:o}", caller, ValidUntilUtc);
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            AccessToken = timeline.AccessToken;
            // An empty value gives MinValue, so the next RefreshToken always refreshes. A value
            // without a zone is read as UTC; an unparsable one throws.
            ValidUntilUtc = string.IsNullOrEmpty(timeline.ValidUntilUtc)
                ? DateTime.MinValue
                : DateTime.Parse(timeline.ValidUntilUtc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            // Each int is cast back to a byte, keeping the low 8 bits; a null cache stays null.
            SerializedTokenCache = timeline.SerializedTokenCache?.Select(b => (byte)b).ToArray();
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
