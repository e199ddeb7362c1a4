/*
 * Reads a user's Google Calendar data through the Calendar v3 API with read-only access. Each
 * public call first gets a credential for the given timeline key, with tokens cached on disk under
 * keyPath, and then builds a CalendarService from it. GetCalendarEvents loads the color palette
 * once into CalendarColors, lists the calendars, filters them by id and fetches each one's events
 * into CalendarGroup objects. GetCalendarList turns calendar entries into unchecked list items
 * that a user can choose from.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Event = Google.Apis.Calendar.v3.Data.Event;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Passing true to FileDataStore treats keyPath as a full folder path rather than a name
        /// under the application data folder.
        /// </summary>
        private readonly FileDataStore _store;
        private readonly string clientSecret;
        private readonly string clientId;

        /// <summary>
        /// Maps Google color ids to color definitions; it stays null until GetColors runs or a
        /// caller sets it.
        /// </summary>
        private IDictionary<string, ColorDefinition> _calendarColors;

        public IDictionary<string, ColorDefinition> CalendarColors
        {
            get => _calendarColors;
            set => _calendarColors = value;
        }

        public GoogleCalendarService(string keyPath)
        {
            clientSecret = "<client-secret>";
            clientId = "<client-id>";
            _store = new FileDataStore(keyPath, true);
        }

        /// <summary>
        /// Replaces the palette with the account's calendar colors, discarding the event colors in
        /// the same response.
        /// </summary>
        public async Task GetColors(string timelineKey)
        {
            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credentials,
                ApplicationName = "GoogleCalendarImporter"
            });

            var result = await service.Colors.Get().ExecuteAsync();
            CalendarColors = result.Calendar;
        }

        /// <summary>
        /// timelineKey serves as the user id, so each timeline keeps its own cached token in
        /// _store; with no cached token the broker runs the browser consent flow. An
        /// ArgumentException from the broker is rethrown as a plain Exception asking for a restart.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets { ClientId = clientId, ClientSecret = clientSecret },
                    new[] { CalendarService.Scope.CalendarReadonly },
                    timelineKey,
                    cancellationToken,
                    _store).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                throw new Exception("*You need to restart ManicTime to activate Google credentials first*");
            }
        }

        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // The palette is needed for the ColorId lookup below, so it is fetched only while null
            // and reused on later calls.
            if (CalendarColors == null)
                await GetColors(timelineKey);
            
            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credentials,
                ApplicationName = "GoogleCalendarImporter"
            }); 

            // A null calendarIds keeps every calendar, an empty array keeps none, and otherwise
            // only the listed ids are kept.
            var calendars = (await service.CalendarList.List().ExecuteAsync())
                           .Items.Where(x => calendarIds == null || calendarIds.Contains(x.Id));

            var groups = new List<CalendarGroup>();

            foreach (var calendar in calendars)
            {
                // Calendars are queried one after another, each awaited before the next request
                // starts.
                var result = await GetCalendarEvents(service, calendar.Id, from, to);

                var g = new CalendarGroup()
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,                        
                    Color = _calendarColors[calendar.ColorId].Background.ToRgb(),
                    CalendarEvents = result.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };

                groups.Add(g);
            }

            return groups.ToArray();
        }

        /// <summary>
        /// TimeMin and TimeMax bound the window, and SingleEvents expands recurring events into
        /// separate instances, so each occurrence in the range comes back as its own item.
        /// </summary>
        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var request = service.Events.List(calendarId);
            request.TimeMin = from;
            request.TimeMax = to;
            request.SingleEvents = true;

            return await request.ExecuteAsync();
        }

        /// <summary>
        /// Every calendar in the user's list is returned, each marked unchecked.
        /// </summary>
        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credentials,
                ApplicationName = "GoogleCalendarImporter"
            });

            var result = await service.CalendarList.List().ExecuteAsync();
            return result.Items.Select(ConvertToClientModel).ToArray();
        }

        /// <summary>
        /// Splits a packed ARGB integer into its bytes; for example 0xFF336699 gives A=255, R=0x33,
        /// G=0x66 and B=0x99.
        /// </summary>
        private System.Windows.Media.Color ToColor(int argb)
        {
            var color = System.Drawing.Color.FromArgb(argb);
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private GoogleCalendarListItem ConvertToClientModel(CalendarListEntry g)
        {
            return new GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = g.Summary,
                Id = g.Id,
                Description = g.Description,
                BackgroundColor = new System.Windows.Media.SolidColorBrush(ToColor(g.BackgroundColor.ToArgb()))
            };
        }
    }
}
