/*
 * Lets the user pick Outlook calendar folders, a title, an update interval in seconds and whether
 * categories are used, then creates or updates a calendar timeline from those choices.
 * OnViewLoaded fills the folder list from the importer and, when a timeline is being edited,
 * restores its earlier settings. CanMoveToNextPage runs on the UI dispatcher: it resets a
 * non-integer interval to 300, then GetConnection builds the timeline, runs a trial import of
 * today's events and adds or updates it in the shared wizard state. A failure stores the exception
 * in Error and shows the connection status; this page is the last one.
 */
namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    using Finkit.ManicTime.Client.Views;
    using Finkit.ManicTime.Common;
    using Finkit.ManicTime.Common.Core;
    using Finkit.ManicTime.Common.Localization;
    using Finkit.ManicTime.Plugins;
    using Finkit.ManicTime.Plugins.Timelines;
    using Finkit.ManicTime.Shared;
    using Finkit.ManicTime.Shared.AppSettings;
    using Finkit.ManicTime.Shared.DayStartShift;
    using Finkit.ManicTime.Shared.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;
        /// <summary>
        /// Kept as text for input binding; CanMoveToNextPage replaces anything int.TryParse rejects
        /// with "300" before GetConnection parses it.
        /// </summary>
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get
            {
                return this.updateInterval;
            }

            set
            {
                if (this.updateInterval == value)
                {
                    return;
                }

                this.updateInterval = value;
                this.OnPropertyChanged(nameof(this.UpdateInterval));
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                if (this.title == value)
                {
                    return;
                }

                this.title = value;
                this.OnPropertyChanged(nameof(this.Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get
            {
                return this.outlookCalendars;
            }

            set
            {
                if (this.outlookCalendars == value)
                {
                    return;
                }

                this.outlookCalendars = value;
                this.OnPropertyChanged(nameof(this.OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get
            {
                return this.connectionStatusVisible;
            }

            set
            {
                if (this.connectionStatusVisible == value)
                {
                    return;
                }

                this.connectionStatusVisible = value;
                this.OnPropertyChanged(nameof(this.ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get
            {
                return this.error;
            }

            set
            {
                if (this.error == value)
                {
                    return;
                }

                this.error = value;
                this.OnPropertyChanged(nameof(this.Error));
            }
        }

        /// <summary>
        /// Computed with no setter, so it raises no change event of its own; OnViewLoaded raises it
        /// once the list is filled. Null or one folder gives false, two or more give true.
        /// </summary>
        public bool MultipleCalendars
        {
            get
            {
                return this.OutlookCalendars == null
                    ? false
                    : this.OutlookCalendars.Count > 1;
            }
        }

        public bool UseCategories
        {
            get
            {
                return this.useCategories;
            }

            set
            {
                if (this.useCategories == value)
                {
                    return;
                }

                this.useCategories = value;
                this.OnPropertyChanged(nameof(this.UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
            // Name and Title start from the same localized display name; OnViewLoaded overwrites
            // Title when a timeline is being edited.
            this.Name = Translation.Current[TimelineSourceTypeInfo.OutlookCalendar.SourceDisplayNameId];
            this.Title = Translation.Current[TimelineSourceTypeInfo.OutlookCalendar.SourceDisplayNameId];
            // 300 seconds, i.e. five minutes, is the default refresh period.
            this.UpdateInterval = "300";
            this.HelpTopic = WebTopics.HelpAddOutlookTimeline;
            this.UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Runs on every load, including reloads, so any earlier list and the ticks the user
            // made in it are replaced.
            List<OutlookCalendarModelItem> calendars = OutlookCalendarImporter.GetAllCalendarFolders()
                .Select(x => new OutlookCalendarModelItem { OutlookCalendarFolder = x })
                .ToList();

            this.OutlookCalendars = calendars;

            // A lone folder is pre-checked so the user can continue without selecting it.
            if (this.OutlookCalendars.Count() == 1)
            {
                this.OutlookCalendars[0].IsChecked = true;
            }

            if (this.State.EditedTimeline != null)
            {
                // Ticks each folder whose id appears in the edited timeline's calendar list; the
                // cast in IsTimelineMember expects an OutlookCalendarTimeline.
                this.OutlookCalendars.Where(x => this.IsTimelineMember(x.OutlookCalendarFolder.Id)).Each(x => x.IsChecked = true);
                this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName)
                    ? Translation.Current[TimelineSourceTypeInfo.OutlookCalendar.SourceDisplayNameId]
                    : this.State.EditedTimeline.DisplayName;
                // TotalSeconds is a double, so a whole value prints as "300"; a fractional one
                // would fail int.TryParse later and be reset to 300.
                this.UpdateInterval = this.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                this.UseCategories = ((OutlookCalendarTimeline)this.State.EditedTimeline).UseCategories;
            }

            this.OnPropertyChanged(nameof(this.MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The work is marshalled onto the UI dispatcher because it sets bound properties and
            // reads the bound list; Task.Run only supplies the Task the override must return, and
            // the dispatcher thread stays busy during the trial import.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // For example "" or "abc" becomes "300", so int.Parse in GetConnection receives a
                // number.
                if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out int _))
                {
                    this.UpdateInterval = "300";
                }

                if (this.GetConnection())
                {
                    return true;
                }

                // Reached when no folder is checked or the import failed; the status area can then
                // show Error.
                this.ConnectionStatusVisible = true;
                return false;
            }));
        }

        /// <summary>
        /// White is used for a new timeline and for a folder not yet in the edited timeline; if an
        /// id matched twice SingleOrDefault would throw, which GetConnection catches into Error.
        /// </summary>
        private int GetCalendarColor(string id)
        {
            return this.State.EditedTimeline == null
                ? ColorHelper.RgbValuesToColor(255, 255, 255)
                : ((OutlookCalendarTimeline)this.State.EditedTimeline).OutlookCalendars
                    .SingleOrDefault(x => x.OutlookCalendarId == id)?.Color ?? ColorHelper.RgbValuesToColor(255, 255, 255);
        }

        /// <summary>
        /// Returns false without setting Error when nothing is checked, false with Error set on any
        /// exception, and true after the timeline is stored in the wizard state.
        /// </summary>
        private bool GetConnection()
        {
            try
            {
                List<OutlookCalendar> calendars = this.OutlookCalendars.Where(x => x.IsChecked).Select(this.GetOutlookCalendar).ToList();
                if (calendars.Count() == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline outlookCalendarTimeline;
                if (this.State.EditedTimeline == null)
                {
                    // A new timeline comes from the factory by timeline and source type name; the
                    // cast expects the factory to return an OutlookCalendarTimeline.
                    outlookCalendarTimeline = (OutlookCalendarTimeline)this.timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, OutlookCalendarLoaderPlugin.SourceTypeName);
                    outlookCalendarTimeline.SourceTypeName = OutlookCalendarLoaderPlugin.SourceTypeName;
                }
                else
                {
                    // When editing, the existing timeline object is changed in place rather than
                    // copied.
                    outlookCalendarTimeline = (OutlookCalendarTimeline)this.State.EditedTimeline;
                }

                // A blank title falls back to a localized default name.
                outlookCalendarTimeline.DisplayName = !string.IsNullOrEmpty(this.Title) ? this.Title : Translation.Current[ArbitraryLanguageStatements.did4];
                // By now UpdateInterval holds an integer, so int.Parse succeeds; "300" becomes a
                // five-minute TimeSpan.
                outlookCalendarTimeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(this.UpdateInterval) ? 300 : int.Parse(this.UpdateInterval));
                outlookCalendarTimeline.OutlookCalendars = calendars;
                outlookCalendarTimeline.SourceAddress = string.Empty;
                outlookCalendarTimeline.UseCategories = this.UseCategories;

                // Imports events for the window from today's midnight to the next midnight,
                // adjusted by the configured day-start shift, with group and activity factories
                // bound to this timeline. The returned events are not used here; any exception
                // thrown reaches the catch below before the timeline is stored.
                OutlookCalendarImporter.GetEvents(
                    calendars,
                    this.UseCategories,
                    () => this.timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(outlookCalendarTimeline),
                    () => this.timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(outlookCalendarTimeline),
                    Clock.Now().Date,
                    Clock.Now().Date.AddDays(1).Date,
                    this.globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan());

                // Adding and updating are kept apart so an edited timeline is not added a second
                // time.
                if (this.State.EditedTimeline == null)
                {
                    this.State.AddTimeline(outlookCalendarTimeline);
                }
                else
                {
                    this.State.UpdateTimeline(outlookCalendarTimeline);
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Together with IsLastPage returning true, a null next page makes this the final wizard
        /// step.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only called when EditedTimeline is set; it matches folder ids against the calendars
        /// saved on that timeline.
        /// </summary>
        private bool IsTimelineMember(string id)
        {
            return ((OutlookCalendarTimeline)this.State.EditedTimeline).OutlookCalendars.Any(x => x.OutlookCalendarId == id);
        }

        /// <summary>
        /// Copies the folder's name and id and keeps any color already saved for that id, so
        /// editing does not reset calendar colors.
        /// </summary>
        private OutlookCalendar GetOutlookCalendar(OutlookCalendarModelItem calendar)
        {
            return new OutlookCalendar
            {
                Name = calendar.OutlookCalendarFolder.Name,
                OutlookCalendarId = calendar.OutlookCalendarFolder.Id,
                Color = this.GetCalendarColor(calendar.OutlookCalendarFolder.Id),
            };
        }
    }
}
