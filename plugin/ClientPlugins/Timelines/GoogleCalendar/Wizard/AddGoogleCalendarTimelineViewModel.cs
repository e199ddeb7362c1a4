/*
 * Drives a single-page wizard step that either connects a new Google Calendar timeline through
 * OAuth or edits an existing one. When an existing timeline is being edited, loading the view
 * fetches its calendars and re-checks the ones it already shows. For a new timeline, the authorize
 * command first gets a credential under a per-instance cache key and then loads calendars with
 * that same key. Leaving the page runs ApplyCurrentPage on the UI dispatcher, which requires at
 * least one checked calendar and then adds or updates the timeline in the shared wizard state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;



public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory timelineFactory;
    private readonly GoogleCalendarService googleCalendarService;
    private string title;
    private bool connectionStatusVisible;
    private Exception error;
    private GoogleCalendarListItem[]? calendarList;
    private bool calendarListVisible;
    private UserCredential? userCredential;
    private CancellationTokenSource? cancellationTokenSource;

    public DelegateCommand AuthorizeCommand { get; private set; }

    public string Title
    {
        get => title;
        set
        {
            if (title == value) return;
            title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool ConnectionStatusVisible
    {
        get => connectionStatusVisible;
        set
        {
            if (connectionStatusVisible == value) return;
            connectionStatusVisible = value;
            OnPropertyChanged(nameof(ConnectionStatusVisible));
            // ConnectionSuccessful is computed and has no setter, so its change is raised here to
            // make bound views re-read it whenever the status area is shown or hidden.
            OnPropertyChanged(nameof(ConnectionSuccessful));
        }
    }

    public Exception Error
    {
        get => error;
        set
        {
            if (error == value) return;
            error = value;
            // Each new value is also passed to ViewHelper.ShowError on the window host, so
            // assigning Error is enough to report a failure.
            ViewHelper.ShowError(WindowHost, error);
            OnPropertyChanged(nameof(Error));
        }
    }

    public GoogleCalendarListItem[]? CalendarList
    {
        get => calendarList;
        set
        {
            if (calendarList == value) return;
            calendarList = value;
            OnPropertyChanged(nameof(CalendarList));
        }
    }

    public bool CalendarListVisible
    {
        get => calendarListVisible;
        set
        {
            if (calendarListVisible == value) return;
            calendarListVisible = value;
            OnPropertyChanged(nameof(CalendarListVisible));
        }
    }

    /// <summary>
    /// True when editing an existing timeline or once a credential was obtained, provided no error
    /// is recorded.
    /// </summary>
    public bool ConnectionSuccessful => (State.EditedTimeline != null || userCredential != null) && Error == null;
    /// <summary>
    /// A fresh GUID per view model; it keys the credential request and the calendar list, and it is
    /// stored as the new timeline's TimelineKey.
    /// </summary>
    private readonly string cacheKey = Guid.NewGuid().ToString();

    public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
    {
        this.timelineFactory = timelineFactory;
        this.googleCalendarService = googleCalendarService;
        Name = Translation.Current["Google Calendar Timeline"];
        Title = Translation.Current["Google Calendar Timeline"];
        HelpTopic = Finkit.ManicTime.Common.WebTopics.HelpAddGoogleTimeline;
        AuthorizeCommand = new DelegateCommand(OnAuthorize);
    }

    public async override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);
        if (State.EditedTimeline != null)
        {
            Title = string.IsNullOrEmpty(State.EditedTimeline!.DisplayName) ? Translation.Current["Google Calendar Timeline"] : State.EditedTimeline!.DisplayName;
            try
            {
                await RefreshCalendarList();
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }
        // Authorization is only offered for new timelines; an edited timeline reuses its stored
        // TimelineKey.
        AuthorizeCommand.CanExecute = State.EditedTimeline == null;
    }

    /// <summary>
    /// Being async void, this handler must catch its own exceptions. A user cancel is ignored
    /// quietly, and the calendar list is refreshed even after a cancel or failure.
    /// </summary>
    private async void OnAuthorize()
    {
        Error = null;
        IsRefreshing = true;
        ShowCancelButton = true;
        // Kept in a field so OnCancel can abort the pending credential request; it is cleared in
        // the finally block once that request ends.
        cancellationTokenSource = new CancellationTokenSource();
        try
        {
            await AuthenticateUser(cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            userCredential = null;
            Error = ex;
        }
        finally
        {
            ShowCancelButton = false;
            IsRefreshing = false;
            cancellationTokenSource = null;
        }
        try
        {
            await RefreshCalendarList();
        }
        catch (Exception ex)
        {
            Error = ex;
        }
        OnPropertyChanged(nameof(ConnectionSuccessful));
        ConnectionStatusVisible = true;
    }

    private async Task<bool> AuthenticateUser(CancellationToken cancellationToken)
    {
        userCredential = await googleCalendarService.GetCredentialsAsync(cacheKey, cancellationToken);
        return userCredential != null;
    }

    private async Task RefreshCalendarList()
    {
        // A null EditedTimeline means a new timeline, so the calendar list is fetched with this
        // instance's cacheKey.
        GoogleCalendarTimeline? result = (GoogleCalendarTimeline?)State.EditedTimeline;

        if (result == null)
        {
            CalendarList = await googleCalendarService.GetCalendarList(cacheKey);
        }
        else
        {
            CalendarList = await googleCalendarService.GetCalendarList(result!.TimelineKey);
            if (result.CalendarsToShow != null)
            {
                // Re-checks saved calendars by Id; for example, with a saved selection of
                // ["a","c"] and a list of a, b and c, items a and c become checked.
                CalendarList.Each(x =>
                {
                    if (result!.CalendarsToShow.Contains(x.Id))
                        x.IsChecked = true;
                });
            }
        }
        CalendarListVisible = true;
    }
    /// <summary>
    /// Runs on a task, but GoNextPage blocks on Dispatcher.Invoke so ApplyCurrentPage touches bound
    /// properties on the UI thread.
    /// </summary>
    public override async Task<bool> CanMoveToNextPage() => await Task.Factory.StartNew(GoNextPage);

    private bool GoNextPage() => Application.Current.Dispatcher.Invoke(ApplyCurrentPage);

    /// <summary>
    /// There is no next page; together with IsLastPage this is the wizard's only step.
    /// </summary>
    public override WizardModel<TimelineEditorWizardState>? GetNextPage()
    {
        return null;
    }

    public override bool IsLastPage => true;

    /// <summary>
    /// Cancel only acts while an authorization is running, aborting it and closing the wizard.
    /// </summary>
    protected override void OnCancel()
    {
        if (cancellationTokenSource != null)
        {
            cancellationTokenSource.Cancel();
            OnCloseRequested(MessageButtons.Cancel);
        }
    }

    /// <summary>
    /// Returning false keeps the wizard on this page. A new timeline without a credential returns
    /// false without setting any error.
    /// </summary>
    private bool ApplyCurrentPage()
    {
        ConnectionStatusVisible = false;
        GoogleCalendarTimeline result;

        if (State.EditedTimeline != null)
        {
            result = (GoogleCalendarTimeline)State.EditedTimeline;
        }
        else
        {
            if (userCredential == null)
                return false;
            result = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarTimeline.GoogleCalendarTimelineSource, GoogleCalendarTimeline.GoogleCalendarTimelineSourceType);
            result.TimelineKey = cacheKey;
            result.SourceTypeName = GoogleCalendarTimeline.GoogleCalendarTimelineSource;
            result.SourceAddress = "";
        }

        result.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Google Calendar Timeline"];
        result.UpdateInterval = TimeSpan.FromMinutes(10);
        // A null CalendarList counts as empty, so nothing checked fails validation.
        var selectedCalendars = CalendarList?.Where(x => x.IsChecked).ToArray() ?? Array.Empty<GoogleCalendarListItem>();
        if (!selectedCalendars.Any())
        {
            Error = new ArgumentException("Please add at least one Google Calendar to the timeline.");
            ConnectionStatusVisible = true;
            return false;
        }
        // Only calendar Ids are stored; these are what RefreshCalendarList matches against when
        // the timeline is edited later.
        result.CalendarsToShow = selectedCalendars.Select(x => x.Id).ToArray();

        if (State.EditedTimeline == null)
        {
            State.AddTimeline(result);
        }
        else
        {
            State.UpdateTimeline(result);
        }

        return true;
    }
}
