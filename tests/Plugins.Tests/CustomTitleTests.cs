using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Plugins.Tests
{
    public class CustomTitleTests
    {
        const string Retriever = "CustomTitleRetreiver";

        static string LocalRules(PluginHost host) => Path.Combine(host.DataDir, "Plugins", "Plugins.CustomTitle", "CustomTitle.local.txt");

        static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "customtitle-" + Guid.NewGuid().ToString("N"))).FullName;

        static PluginHost StartWith(JObject environment, params string[] rules)
        {
            var host = TestHost.Start(environment);
            File.WriteAllLines(LocalRules(host), rules);
            return host;
        }

        [Theory]
        [InlineData(null)]
        [InlineData("notepad\t^(.+) - Notepad$")]
        [InlineData("defaults")]
        public void AtStartAnOldRulesFileIsMovedIntoPlaceUnlessItHoldsOnlyTheDefaultRules(string old)
        {
            // A host started without an old file writes the default rules, which are read here for
            // comparison.
            var defaults = File.ReadAllText(LocalRules(TestHost.Start()));
            var dir = NewDir();
            var oldFile = Path.Combine(dir, "jumplistrules.txt");
            // Null means there is no old file; the new local file must then hold the defaults.
            if (old != null)
                File.WriteAllText(oldFile, old == "defaults" ? defaults : old);

            var host = TestHost.Start(new JObject { ["dataDir"] = dir });

            Assert.False(File.Exists(oldFile));
            Assert.Equal(old == null || old == "defaults" ? defaults : old, File.ReadAllText(LocalRules(host)));
        }

        [Theory]
        [InlineData("notepad", "readme.txt - Notepad", "Custom Title | readme.txt | readme.txt")]
        [InlineData("notepad", "Notepad", "none")]
        [InlineData("code", "a.cs - proj - Code", "Custom Title | proj | proj/a.cs")]
        [InlineData("word", "cv.docx - Word", "Custom Title | cv.docx | cv")]
        [InlineData("calc", "Calculator", "none")]
        public void ATitleBecomesADocumentByTheLocalAndCommonRules(string process, string title, string expected)
        {
            var common = Path.Combine(AppContext.BaseDirectory, "CustomTitle.txt");
            // The common rules sit beside the test binaries and are deleted in finally, so they
            // cannot reach other tests.
            File.WriteAllLines(common, new[] { "word\t^(.+) - Word$\t\t\t^(.+)\\.docx - Word$" });
            try
            {
                // For "a.cs - proj - Code" the groups are a.cs and proj, so "$2/$1" gives
                // proj/a.cs and "$2" gives proj.
                var host = StartWith(null, "notepad\t^(.+) - Notepad$", "code\t^(.+) - (.+) - Code$\t\t\t^(.+) - (.+) - Code$\t\t$2/$1\t$2");

                Assert.Equal(expected, host.Answer(Retriever, process, title));
            }
            finally
            {
                File.Delete(common);
            }
        }

        [Fact]
        public void AnEditOfTheRulesFileTakesEffectOnTheNextTitle()
        {
            var host = StartWith(null, "notepad\t^(.+) - Notepad$");
            Assert.Equal("Custom Title | a.txt | a.txt", host.Answer(Retriever, "notepad", "a.txt - Notepad", handle: 1));

            // The reload is not immediate, so the loop polls up to 48 times, 100 ms apart, each
            // time with a new window handle.
            File.WriteAllText(LocalRules(host), "notepad\t^(.+)\\.txt - Notepad$" + Environment.NewLine);

            var answer = "";
            for (var window = 2; window < 50 && answer != "Custom Title | a | a"; window++)
            {
                Thread.Sleep(100);
                answer = host.Answer(Retriever, "notepad", "a.txt - Notepad", handle: window);
            }
            Assert.Equal("Custom Title | a | a", answer);
        }

        [Fact]
        public void WhenTheSettingIsTurnedOnTheDocumentIsTheMostRecentPathTheJumpListsName()
        {
            var config = NewDir();
            var lists = Directory.CreateDirectory(Path.Combine(config, "Microsoft", "Windows", "Recent", "AutomaticDestinations")).FullName;
            // The jump lists are looked up under XDG_CONFIG_HOME. The variable is process-wide, so
            // it is restored in finally.
            var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                var host = StartWith(null, "notepad\t^(.+) - Notepad$");
                // The newest matching entry across all files wins: /docs at 01-03 beats /other at
                // 01-02 and /old at 01-01.
                File.WriteAllText(Path.Combine(lists, "1.automaticDestinations-ms"), "2026-01-01T00:00:00Z\t/old/a.txt\n2026-01-03T00:00:00Z\t/docs/a.txt\n");
                File.WriteAllText(Path.Combine(lists, "2.automaticDestinations-ms"), "2026-01-02T00:00:00Z\t/other/a.txt\n");
                host.Settings.Update("CustomTitle.JumpListRuleFilesEnabled", true);
                Assert.Equal("Custom Title | a.txt | /docs/a.txt", host.Answer(Retriever, "notepad", "a.txt - Notepad", Environment.ProcessId, handle: 1));

                // A newer entry in another file takes over, at 01-04; a new handle asks again.
                File.WriteAllText(Path.Combine(lists, "2.automaticDestinations-ms"), "2026-01-04T00:00:00Z\t/new/a.txt\n");
                Assert.Equal("Custom Title | a.txt | /new/a.txt", host.Answer(Retriever, "notepad", "a.txt - Notepad", Environment.ProcessId, handle: 2));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            }
        }
    }
}
