// Host stand-in: what the add-timeline wizards and views use: the wizard model (with a page's busy
// state, cancel and close request), its state, the timeline factory, the view base class, commands,
// translations and help topics.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views
{
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public Action<Timeline> AddTimeline { get; set; }
        public Action<Timeline> UpdateTimeline { get; set; }
    }

    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string sourceTypeName);
    }

    /// <summary>A page of a wizard: the host shows its view, calls OnViewLoaded, then CanMoveToNextPage.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(true);

        public abstract WizardModel<TState> GetNextPage();

        public virtual bool IsLastPage => false;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        bool isRefreshing;
        bool showCancelButton;

        /// <summary>The window that shows the wizard (none here).</summary>
        public object WindowHost { get; set; }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set { isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set { showCancelButton = value; OnPropertyChanged(nameof(ShowCancelButton)); }
        }

        /// <summary>The wizard asks the page to close with this result.</summary>
        public event Action<MessageButtons> CloseRequested;

        /// <summary>The user pressed Cancel while the page was busy.</summary>
        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        readonly Action execute;
        bool canExecute;

        public DelegateCommand(Action execute) => this.execute = execute;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CanExecuteChanged;

        bool ICommand.CanExecute(object parameter) => canExecute;

        public void Execute(object parameter) => execute();
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>No translations here: a key stands for itself.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }

    public static class WebTopics
    {
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
    }

    public class TimelineSourceTypeInfo
    {
        public static readonly TimelineSourceTypeInfo OutlookCalendar = new TimelineSourceTypeInfo { SourceDisplayNameId = "TimelineSourceType.OutlookCalendar" };

        public string SourceDisplayNameId { get; private set; }
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new Translation();

        public string this[string key] => key;
    }

    public static class ArbitraryLanguageStatements
    {
        public const string did4 = "ArbitraryLanguageStatements.did4";
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class Clock
    {
        public static Func<DateTime> Now = () => DateTime.Now;
    }
}
