/*
 * Backs the last wizard page for adding or editing an Exchange calendar timeline, where the user
 * sets a title and an update interval in seconds and checks the Office 365 connection. On load, an
 * edited timeline's values and stored credentials are copied into the page, and the connection
 * test runs right away. TestConnection sets IsAuthSuccess, and moving past the page is allowed
 * only when it is true. At that point TrySaveTimeline writes the title, the interval and the
 * current credentials into a new or existing timeline and hands it to the wizard state.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.Identity.Client;
using Exception = System.Exception;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory _timelineFactory;
    private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _iIpe;
    private readonly GlobalAppSettings _globalAppSettings;
    /// <summary>
    /// Set to true once an existing timeline has loaded its credentials. TestConnection passes its
    /// negation to the silent token refresh.
    /// </summary>
    private bool _hasDefaultAccountAlreadyBeenSet;
    private DelegateCommand _testConnection;
    private string _updateInterval;
    private string _title;
    private bool _connectionStatusVisible;
    private bool _isAuthSuccess;
    private System.Exception _error;

    public DelegateCommand TestConnectionCommand
    {
        get => _testConnection;
        set => _testConnection = value;
    }

    public string UpdateInterval
    {
        get => _updateInterval;
        set
        {
            if (_updateInterval == value)
                return;

            _updateInterval = value;
            OnPropertyChanged(nameof(UpdateInterval));
        }
    }

    public string Title
    {
        get => _title;
        set
        {
            if (_title == value)
                return;

            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool ConnectionStatusVisible
    {
        get => _connectionStatusVisible;
        set
        {
            if (_connectionStatusVisible == value)
                return;

            _connectionStatusVisible = value;
            OnPropertyChanged(nameof(ConnectionStatusVisible));
        }
    }

    public bool IsAuthSuccess
    {
        get => _isAuthSuccess;
        set
        {
            if (_isAuthSuccess == value)
                return;

            _isAuthSuccess = value;
            OnPropertyChanged(nameof(IsAuthSuccess));
        }
    }

    public System.Exception Error
    {
        get => _error;
        set
        {
            if (_error == value)
                return;

            _error = value;
            OnPropertyChanged(nameof(Error));
        }
    }

    public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
        Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials,
        Office365Authentication authentication,
        Office365CalendarService office365CalenderService,
        IPE iIpe,
        GlobalAppSettings globalAppSettings)
    {
        _timelineFactory = timelineFactory;
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _authentication = authentication;
        _office365CalenderService = office365CalenderService;
        _iIpe = iIpe;
        _globalAppSettings = globalAppSettings;

        Name = Translation.Current["Wizard_ExchangeCalendar_Configure_Header"];
        Title = Translation.Current["Wizard_ExchangeCalendar_Configure_Header"];
        // Seconds, so the default of 900 means a 15-minute interval.
        UpdateInterval = "900";
        HelpTopic = Finkit.ManicTime.Common.WebTopics.HelpAddExchangeTimeline;
        IsAuthSuccess = false;
        TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        if (State.EditedTimeline == null)
            return;

        // An edited timeline here is assumed to be an ExchangeCalendarTimeline; any other type
        // makes the cast throw InvalidCastException.
        var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
        Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
            ? Translation.Current["Wizard_ExchangeCalendar_Configure_Header"]
            : State.EditedTimeline.DisplayName;
        UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

        // Credentials are seeded from the timeline only when it has a stored access token;
        // otherwise the shared credentials stay as they are.
        if (timeline.AccessToken != null)
        {
            _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
        }

        _hasDefaultAccountAlreadyBeenSet = true;
        // Editing an existing timeline tests the connection without any user action, so the Next
        // check can pass when the stored token still works.
        TestConnection();
    }

    // ReSharper disable once AsyncVoidMethod
    // Exceptions are handled inside the method
    private async void TestConnection()
    {
        try
        {
            Error = null;
            ConnectionStatusVisible = false;
            // After ConfigureAwait(false), the rest of the method, including the property setters,
            // may run on a thread-pool thread.
            await _authentication.RefreshTokenSilentlyAsync(!_hasDefaultAccountAlreadyBeenSet).ConfigureAwait(false);
            // Loads today's calendar items only as a probe. If authentication or the call fails,
            // the exception lands in the catch block.
            await _office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
            IsAuthSuccess = true;
        }
        catch (Exception e)
        {
            // Every failure is logged and shown through Error and the status flag, so no exception
            // leaves this async void method.
            ApplicationLog.WriteError(e);
            Error = e;
            IsAuthSuccess = false;
            ConnectionStatusVisible = true;
        }
    }

    /// <summary>
    /// The work is moved onto the UI dispatcher because it sets bound properties and changes the
    /// wizard state.
    /// </summary>
    public override Task<bool> CanMoveToNextPage() => Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
    {
        // An empty or non-numeric interval becomes "15", so the int.Parse in TrySaveTimeline
        // cannot fail. For example, "abc" is saved as 15 seconds.
        if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
        {
            UpdateInterval = "15";
        }
        
        if (!TrySaveTimeline())
        {
            ConnectionStatusVisible = true;
            return false;
        }

        return true;
    }));

    /// <summary>
    /// An edited timeline keeps its own color. A new one gets a color built from three resource
    /// integers, each cast to a byte.
    /// </summary>
    private int GetTimelineColor()
    {
        if (State.EditedTimeline != null)
            return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;

        return ColorHelper.RgbValuesToColor(
            (byte)ResourceLoader.GetInt32(12),
            (byte)ResourceLoader.GetInt32(13),
            (byte)ResourceLoader.GetInt32(14));
    }

    private bool TrySaveTimeline()
    {
        // Nothing is saved unless the last connection test succeeded. The caller then shows the
        // connection status.
        if (!IsAuthSuccess)
            return false;

        // A new timeline comes from the factory only when no timeline is being edited.
        var timeline = (ExchangeCalendarTimeline)(State.EditedTimeline
            ?? _timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.SourceTypeName));
        timeline.DisplayName = Title;
        timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
        timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
        timeline.AccessToken = _credentials.AccessToken;
        timeline.ValidUntilUtc = _credentials.ValidUntilUtc.FormatIso8601();
        // The token cache bytes are stored as an int array, one element per byte. A null cache
        // stays null.
        timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(b => (int)b).ToArray();
        timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

        // A new timeline is added to the wizard state, and an edited one is updated in place.
        if (State.EditedTimeline == null)
            State.AddTimeline(timeline);
        else
            State.UpdateTimeline(timeline);

        return true;
    }

    /// <summary>
    /// No page follows this one, which matches IsLastPage being true.
    /// </summary>
    public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

    public override bool IsLastPage => true;
}
