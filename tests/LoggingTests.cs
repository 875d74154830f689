/*
 * Tests check what LoggingService writes to System.Diagnostics.Trace by attaching a temporary
 * listener that records each line while the logging calls run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Synovik.SharePoint.Common.Logging;
using Xunit;

namespace RenneVan.Tests
{
    public class LoggingTests
    {
        /// <summary>Keeps the lines written to System.Diagnostics.Trace.</summary>
        private class Lines : TraceListener
        {
            public readonly List<string> Written = new List<string>();
            public override void Write(string message) { }
            /// <summary>
            /// Only WriteLine output is kept, so each expected entry must be one whole line;
            /// anything sent through Write is dropped.
            /// </summary>
            public override void WriteLine(string message) { Written.Add(message); }
        }

        private static List<string> Traced(System.Action log)
        {
            Lines lines = new Lines();
            Trace.Listeners.Add(lines);
            // The finally block removes the listener even if a log call throws, so later tests
            // never record into it.
            try { log(); }
            finally { Trace.Listeners.Remove(lines); }
            return lines.Written;
        }

        [Fact]
        public void LogMessageAndLogErrWriteInTheWebPartsArea()
        {
            LoggingService log = new LoggingService(LoggingService.Site.starTv, "NewsList");

            List<string> written = Traced(() =>
            {
                log.LogMessage(LoggingService.ErrorLevel.Warning, "m");
                log.LogErr("e");
            });

            // Each line holds four tab-separated fields: the area name, the level, then Verbose
            // for messages or Unexpected for errors, and finally the text.
            Assert.Equal(new[] { "starTv.NewsList\tWarning\tVerbose\tm", "starTv.NewsList\tError\tUnexpected\te" }, written);
            Assert.Single(log.Areas);
            Assert.Equal(new[] { "Info", "Warning", "Error" }, log.Areas["starTv.NewsList"].Categories.ConvertAll(c => c.Name));
        }

#pragma warning disable 618
        [Fact]
        public void ObsoleteStaticCallsWriteThroughCurrent()
        {
            List<string> written = Traced(() =>
            {
                LoggingService.LogMessage(LoggingService.WARNING, "m");
                LoggingService.LogError("e");
            });

            // The static calls log under the area starGr., with nothing after the dot.
            Assert.Equal(new[] { "starGr.\tWarning\tVerbose\tm", "starGr.\tError\tUnexpected\te" }, written);
        }
#pragma warning restore 618
    }
}
