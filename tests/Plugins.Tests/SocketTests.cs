using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Finkit.ManicTime.Client;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;
using Xunit;

namespace Plugins.Tests
{
    // The first host of the test run holds the port; the caches that every host reads are static.
    public class SocketTests
    {
        [Fact]
        public void APageSentByTheBrowserIsTheDocumentOfItsProcessByIdElseByMappedName()
        {
            var host = TestHost.Start();

            using var browser = Browser(@"{""ProcessId"":4242,""Url"":""https://example.org/a/b"",""Title"":""A""}",
                                        @"{""ProcessName"":""Firefox"",""Url"":""https://example.net/z"",""Title"":""Z""}");

            Assert.EndsWith(" | https://example.org/a/b | https://example.org/a/b", Await(() => host.Answer("SocketDocumentRetreiver", "chrome", "A - Chrome", 4242)));
            Assert.EndsWith(" | https://example.net/z | https://example.net/z", Await(() => host.Answer("SocketDocumentRetreiver", "zen", "x")));
            Assert.Equal("none", host.Answer("SocketDocumentRetreiver", "chrome", "B - Chrome", 4243));
        }

        [Fact]
        public void AProcessWhosePageIsPrivateIsPrivateAndOthersNormal()
        {
            var host = TestHost.Start();

            using var browser = Browser(@"{""ProcessId"":777,""Url"":""https://example.org/"",""IsPrivate"":true}");

            Assert.Equal("Private", Await(() => Status(host, 777), "Normal"));
            Assert.Equal("Normal", Status(host, 778));
        }

        static string Status(PluginHost host, int processId) =>
            host.Status(new ActiveProcess { ProcessName = "chrome", ProcessId = processId }, 0).Single(l => l.StartsWith("SocketStatusProvider: ")).Substring(22);

        static string Await(Func<string> answer, string before = "none")
        {
            string text = before;
            SpinWait.SpinUntil(() => (text = answer()) != before, 5000);
            return text;
        }

        /// <summary>A browser extension's connection that sent the messages; it stays open while the test reads the answers.</summary>
        static ClientWebSocket Browser(params string[] messages)
        {
            var client = new ClientWebSocket();
            client.ConnectAsync(new Uri("ws://127.0.0.1:" + DocumentSocketServer.DefaultPort), default).Wait();
            // The library fails a session whose first message comes before the server has opened it.
            Thread.Sleep(300);
            foreach (var message in messages)
                client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default).Wait();
            return client;
        }
    }
}
