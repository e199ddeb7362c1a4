using System;
using System.Linq;
using Finkit.ManicTime.Client;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;
using UIAComWrapper;
using Xunit;

namespace Plugins.Tests
{
    public class BraveTests
    {
        /// <summary>
        /// The name matches the profile at the end of the default title "Example - Brave Work"; the
        /// cases below show that the default action is needed too.
        /// </summary>
        const string ProfileButton = "{ 'controlType': 'Button', 'name': 'Work', 'defaultAction': 'Press' }";

        // Window 100 with the text "Example": a dead-end pane, then the profile button and the address bar four panes down.
        static PluginHost Start(string address = "https://example.org/page", string title = "Example - Brave Work", string button = ProfileButton)
        {
            // The title, address and button are pasted into the JSON unescaped, so a value holding
            // a quote breaks parsing.
            var environment = JObject.Parse($@"{{ 'windows': [ {{ 'handle': 100, 'text': 'Example', 'element': {{ 'name': '{title}', 'children': [
                {{ 'children': [ {{ }}, {{ 'children': [ {{ 'children': [ {{ 'children': [ {button},
                {{ 'controlType': 'Group', 'children': [ {{ 'controlType': 'Edit', 'value': '{address}' }} ] }} ] }} ] }} ] }} ] }} ] }} }} ] }}");
            AutomationElement.LoadWindows(environment["windows"]);
            return TestHost.Start(environment);
        }

        /// <summary>
        /// Window 100 is the handle loaded in Start. Single fails when the provider logs no line or
        /// more than one line.
        /// </summary>
        static string Status(PluginHost host, string processName = "brave", int? version = 120) =>
            host.Status(new ActiveProcess { ProcessName = processName, ProcessId = 1234, ProductMajorPart = version }, 100)
                .Single(l => l.StartsWith("BraveApplicationStatusProvider: ", StringComparison.Ordinal)).Split(": ")[1];

        [Fact]
        public void TheActiveTabsUrlIsTheDocument()
        {
            // The URL is the value of the Edit inside the Group, given as browser, host, then the
            // full URL.
            Assert.Equal("brave | example.org | https://example.org/page", Start().Answer("Brave88UrlRetreiver", "brave", "Example - Brave", 1234, 120, 100));
        }

        [Theory]
        [InlineData("example.org/x", "brave | example.org | https://example.org/x")]
        [InlineData("search words", "none")]
        public void TheAddressBarIsReadAsAUrl(string address, string expected)
        {
            Assert.Equal(expected, Start(address).Answer("Brave88UrlRetreiver", "brave", "Example - Brave", 1234, 120, 100));
        }

        /// <summary>
        /// The button must carry the title's profile name, be enabled, have a default action and
        /// have no description, or the window is Paused. "Other - Brave" names no profile and is
        /// Paused; "Other" lacks the Brave suffix and stays Active.
        /// </summary>
        [Theory]
        [InlineData("Example - Brave Work", ProfileButton, "Active")]
        [InlineData("Example - Brave Home", ProfileButton, "Paused")]
        [InlineData("Example - Brave Work", "{ 'controlType': 'Button', 'name': 'Work', 'defaultAction': 'Press', 'isEnabled': false }", "Paused")]
        [InlineData("Example - Brave Work", "{ 'controlType': 'Button', 'name': 'Work', 'defaultAction': 'Press', 'description': 'd' }", "Paused")]
        [InlineData("Example - Brave Work", "{ 'controlType': 'Button', 'name': 'Work' }", "Paused")]
        [InlineData("Other - Brave", ProfileButton, "Paused")]
        [InlineData("Other", ProfileButton, "Active")]
        public void AWindowIsPausedWhenNoProfileButtonOfTheTitlesProfileIsFound(string title, string button, string expected)
        {
            Assert.Equal(expected, Status(Start(title: title, button: button)));
        }

        /// <summary>
        /// Brave before 88, Brave of unknown version and other browsers all give none, both from
        /// the retriever and from the status provider.
        /// </summary>
        [Theory]
        [InlineData("brave", 87)]
        [InlineData("brave", null)]
        [InlineData("chrome", 120)]
        public void OnlyBrave88AndLaterIsAsked(string processName, int? version)
        {
            var host = Start();

            Assert.Equal("none", host.Answer("Brave88UrlRetreiver", processName, "Example - Brave", 1234, version, 100));
            Assert.Equal("none", Status(host, processName, version));
        }
    }
}
