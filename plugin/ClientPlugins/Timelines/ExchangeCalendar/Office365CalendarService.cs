/*
 * Fetches calendar events for a time range from an Office 365 calendar-view endpoint, first making
 * sure the shared credentials hold a current access token. GetCalendarItems calls RefreshToken,
 * which returns at once while the expiry is not past; otherwise it runs interactive authentication
 * when no token cache exists, or a silent refresh when one does. When a timeline is passed, the
 * renewed token, expiry and cache are copied onto it and saved through the messaging client. The
 * response's "value" array is then deserialized into calendar items.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
  public class Office365CalendarService
  {
    readonly Office365Authentication m_Authentication;
    readonly Office365Credentials m_Credentials;
    readonly TimelinesMessageClient m_TimelinesMessageClient;
    readonly GlobalAppSettings m_GlobalAppSettings;

    public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient, GlobalAppSettings globalAppSettings)
    {
      m_Credentials = globCredentials;
      m_Authentication = authentication;
      m_TimelinesMessageClient = timelinesMessageClient;
      m_GlobalAppSettings = globalAppSettings;
    }

    public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
    {
      await RefreshToken(timeline).ConfigureAwait(false);
      var credential = new AuthenticationHeaderValue("Bearer", m_Credentials.AccessToken);

      // A configured address replaces the default; it must end with a slash, since the path is
      // appended directly.
      var address = m_GlobalAppSettings.GetSnapshot().Get<string>("Office365CalendarAddress") ?? "https://outlook.office.com/api/v2.0/";
      // The "s" format writes each bound as yyyy-MM-ddTHH:mm:ss, with no time-zone offset.
      var uri = (address + "me/calendarview?startDateTime={0:s}&endDateTime={1:s}&$select=Start,End,Subject,IsAllDay,Location,Categories")
        .SafeFormat(from, to);
      
      HttpClient client = null;
      string responseData;
      try
      {
        client = new HttpClient();

        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // A new id is generated for every request, because each call builds its own client.
        client.DefaultRequestHeaders.Add("client-request-id", Guid.NewGuid().ToString());
        client.DefaultRequestHeaders.Authorization = credential;

        var response = await client.GetAsync(uri).ConfigureAwait(false);
        // The body is read before the status check, so a failure message can include the server's
        // reply.
        responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
          throw new Exception("{0}: {1}".SafeFormat(response.StatusCode, responseData));
        }
      }
      finally
      {
        client?.Dispose();
      }

      // Only a successful response reaches this point, so responseData is always assigned here.
      var data = JToken.Parse(responseData);
      return JsonConvert.DeserializeObject<Office365CalendarItem[]>(data["value"].ToString(), JsonSettings.Default);
    }

    async Task RefreshToken(ExchangeCalendarTimeline timelineToRefresh)
    {
      // A token whose expiry equals the current UTC time still counts as valid.
      if (m_Credentials.ValidUntilUtc >= DateTime.UtcNow)
      {
        // Token still valid
        return;
      }
      
      if (m_Credentials.SerializedTokenCache == null)
      {
        await m_Authentication.AuthenticateAsync().ConfigureAwait(false);
      }
      else
      {
        await m_Authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
      }

      if(timelineToRefresh != null) 
        UpdateTimeline(timelineToRefresh);
    }

    void UpdateTimeline(ExchangeCalendarTimeline timelineToUpdate)
    {

      timelineToUpdate.AccessToken = m_Credentials.AccessToken;
      timelineToUpdate.ValidUntilUtc = m_Credentials.ValidUntilUtc.FormatIso8601();
      
      // The timeline stores the token cache as integers, so each byte becomes one int of the same
      // value.
      timelineToUpdate.SerializedTokenCache =  m_Credentials.SerializedTokenCache.Select(b => (int)b).ToArray();
      timelineToUpdate.SerializedTokenCacheFormat = m_Credentials.SerializedTokenCacheFormat;

      // Result blocks this thread until the save completes.
      var newTimeline = m_TimelinesMessageClient.SaveTimeline(timelineToUpdate, CancellationToken.None).Result;
      // Copies the saved copy's timestamp back, keeping the caller's object in step with the
      // stored one.
      timelineToUpdate.Timestamp = newTimeline.Timestamp;
    }
  }
}
