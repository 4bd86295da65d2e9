/*
 * Tests for Console2, which must print text without its colour markers, and for DlTraceLogger,
 * which must write to a dated file under the application data folder, keeping debug lines out
 * unless debug mode is on and echoing errors to the console. Parallel runs are turned off because
 * Console.SetOut changes the console for the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Common;
using Xunit;

// Console and the Wi-Fi stand-in's adapters are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// The original writer is restored even if the action throws, so later tests still write to
        /// the real console.
        /// </summary>
        private static string CaptureConsole(Action write)
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { write(); }
            finally { Console.SetOut(original); }
            return output.ToString();
        }

        [Fact]
        public void Console2WritesMessagesWithoutTheirColourMarkers()
        {
            var output = CaptureConsole(() =>
            {
                Console2.WriteLine("<%Red%>red <%B-Blue%>on blue<%Default%> plain");
                Console2.Write("<%Green%>no newline");
                Console2.WriteLine(null);
                Console2.WriteLine(" <%Red%>100 <% done");
            });

            // The expected text shows that every marker is removed, that WriteLine(null) adds
            // neither text nor a line break, and that an unclosed "<%" is printed as it stands.
            Assert.Equal("red on blue plain" + Environment.NewLine + "no newline 100 <% done" + Environment.NewLine, output);
        }

        [Fact]
        public void DlTraceLoggerWritesADatedLogAndDebugLinesOnlyInDebugMode()
        {
            // A logger that may not reuse the file listener of an earlier one gets its own file.
            new DlTraceLogger("TraceTestEarlier");
            // The expected path is the roaming application data folder, a folder named after the
            // running executable, and the log name with today's date.
            var logger = new DlTraceLogger("TraceTest", useActiveTraceFileListener: false);
            var folder = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder,
                $"TraceTest-{DateTime.Now:yyyy-MM-dd}.log"), logger.FullLogPath);

            // A fresh GUID in each line lets the asserts find this run's lines, even if the dated
            // file already holds others.
            var id = Guid.NewGuid();
            logger.TraceWrite($"info {id}");
            // Written before DebugMode is set, so it must be absent from the log.
            logger.WriteDebug($"hidden {id}");
            logger.DebugMode = true;
            logger.DebugTraceWrite($"debug {id}");
            var console = CaptureConsole(() => logger.ReportError($"failed {id}"));

            var log = File.ReadAllText(logger.FullLogPath);
            Assert.Contains($"Information | info {id}", log);
            Assert.DoesNotContain($"hidden {id}", log);
            Assert.Contains($"Verbose | debug {id}", log);
            Assert.Contains($"Error | failed {id}", log);
            // ReportError must also print exactly one "Error: " line to the console.
            Assert.Equal($"Error: failed {id}" + Environment.NewLine, console);
        }
    }
}
