/*
 * Code-behind for the wizard view; it only loads its XAML-defined layout through
 * InitializeComponent.
 */
using Finkit.ManicTime.Client.Main.Views;
using System.Windows;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
