/*
 * Writes timestamped, machine-tagged lines through System.Diagnostics.Trace into a dated log file
 * under the user's application data folder. The constructor settles the file name and calls
 * InitTrace, which adds a file listener unless a TextWriterTraceListener is already registered.
 * TraceWrite, WriteDebug and ReportError all end in Trace.WriteLine. Trace listeners and AutoFlush
 * are process-wide, so settings made here reach every other Trace user, and Dispose closes them
 * all.
 */
#define TRACE
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime;

namespace Common
{
    public class DlTraceLogger : IDisposable
    {
        private readonly string machineName;
        public string FullLogPath { get; set; }   
        public bool DebugMode { get; set; }
        private string AddSuffixToLogFilename()
        {
            string suffix = DateTime.Now.ToString("yyyy-MM-dd");
            // Every ".log" in the name is replaced, so "App.log" becomes "App-yyyy-MM-dd.log" with
            // today's date, while a name without ".log" gets no date at all.
            return LogFilename.Replace(".log", "-"+ suffix + ".log");
        }
        public string LogFilename { get; set; } = "App.log";
        public bool ImplementLogFilenameDateSuffix { get; set; }  = true;
        
        public DlTraceLogger(string logFilename = null, bool useActiveTraceFileListener = true)
        {
            if (logFilename != null)
            {
                LogFilename = logFilename;
                // A name with no dot gets ".log", so "trace" becomes "trace.log" and the date
                // suffix can then match.
                if (!LogFilename.Contains("."))
                    LogFilename += ".log";
            }
            
            InitTrace(null, false, useActiveTraceFileListener);
            // The machine name set here prefixes every line TraceWrite emits.
            if (machineName == null) machineName = Environment.MachineName;
        }

        public void WriteDebug(object msg)
        {
            if (!DebugMode)
                return;
            TraceWrite(msg, TraceEventType.Verbose);
        }
        public void DebugTraceWrite(object msg)
        {
            if (!DebugMode)
                return;
            TraceWrite(msg, TraceEventType.Verbose);
        }
        public void TraceWrite(object msg, TraceEventType traceEventType = TraceEventType.Information)
        {
            try
            {
                // Each line reads machine, sortable timestamp right-aligned in 20 characters,
                // event type padded to 12, then the message; listener exceptions are swallowed so
                // logging never throws to callers.
                Trace.WriteLine($"{machineName}|{DateTime.Now,20:s}|{traceEventType,12} | {msg}");
            }
            catch (Exception) { }
        }    

        public void ReportError(object msg, bool includeConsoleOutput = true)
        {
            TraceWrite(msg, TraceEventType.Error);
            if (includeConsoleOutput)
                Console2.WriteLine($"<%Red%>Error:<%Default%> {msg}", true, false);
        }

        public void InitTrace(string logFilename = null, bool removeExisting = false, bool useActiveTraceFileListener = true)
        {
            try
            {
                // If any listeners are defined and the useActiveTraceFileListener is true, see if there is a TextWriterTraceListener and skip out if so 
                if (useActiveTraceFileListener && Trace.Listeners.Count > 0)
                {
                    foreach (TraceListener item in Trace.Listeners)
                    {

                        // The check compares the exact type name, so a subclass of
                        // TextWriterTraceListener does not stop a second file listener being
                        // added.
                        if (item.GetType().Name == "TextWriterTraceListener")
                            return;
                    }
                }

                if (logFilename != null)
                    LogFilename = logFilename;

                // LogFilename keeps the name without the date, so a later call dates it only once.
                string datedLogFilename = ImplementLogFilenameDateSuffix ? AddSuffixToLogFilename() : LogFilename;


                // Without removeExisting a file listener is always added; with it, the first
                // listener is removed and replaced only when it is named "Default", and when no
                // listeners exist one is simply added.
                bool removeDefault = !removeExisting;
                bool appendToListener = Trace.Listeners.Count == 0;

                if (removeExisting)
                {
                    if (!appendToListener)
                        removeDefault = Trace.Listeners[0].Name == "Default";

                    if (removeDefault)
                      Trace.Listeners.RemoveAt(0);
                }


                if (appendToListener || removeDefault)
                {
                    // The log folder is named after the running executable without its extension.
                    string logFolderName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                    string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), logFolderName, datedLogFilename);


                    FullLogPath = logFilePath;

                    if (!Directory.Exists(Path.GetDirectoryName(logFilePath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                    using (var traceListener = new TextWriterTraceListener(logFilePath, "FileListener"))
                    {
                        Trace.Listeners.Add(traceListener);
                    }
                    // AutoFlush pushes each line to the file as soon as it is written.
                    Trace.AutoFlush = true;
                }
            }
            catch (Exception) { }
        }

        #region Dispose Methods

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Safe to call any Dispose method again
            if (disposing)
            {
                // Flush then Close act on every registered Trace listener, not only the one this
                // class added.
                Trace.Flush();
                Trace.Close();
            }
        }

        #endregion
    }
}
