using System;
using System.IO;
using Xunit;

namespace Plugins.Tests
{
    public class ComRetrieverTests
    {
        [Theory]
        [InlineData("AutoCADRetriever", "acad")]
        [InlineData("MsProjectRetriever", "WINPROJ")]
        [InlineData("VisioRetriever", "visio")]
        public void ARetrieverAsksItsApplicationOnlyForItsOwnProcess(string retriever, string processName)
        {
            var host = TestHost.Start();

            // The process name alone decides: the retriever's own process reaches COM and fails
            // there, while another process gets none without being asked.
            Assert.StartsWith("error COMException", host.Answer(retriever, processName, "Drawing1 - app"));
            Assert.Equal("none", host.Answer(retriever, "notepad", "Drawing1 - app"));
        }

        [Fact]
        public void AcrobatLogsItsErrorOnceAndThenAnswersNone()
        {
            var host = TestHost.Start();
            var log = new StringWriter();
            var standardError = Console.Error;
            // Standard error is captured and then restored in finally, so later tests still write
            // to the real stream.
            Console.SetError(log);
            try
            {
                Assert.Equal("none", host.Answer("AcrobatRetreiver", "AcroRd32", "a.pdf - Adobe Acrobat Reader"));
                Assert.Equal("none", host.Answer("AcrobatRetreiver", "AcroRd32", "b.pdf - Adobe Acrobat Reader"));
            }
            finally
            {
                Console.SetError(standardError);
            }

            // The error of two failed queries appears in exactly one line of the log.
            Assert.Single(log.ToString().Split('\n'), l => l.Contains("AcrobatRetreiver.GetDocumentInfoFromAcrobat"));
        }
    }
}
