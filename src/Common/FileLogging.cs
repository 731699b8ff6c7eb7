/*
 * Queues log entries from any thread and writes them to a dated file on a single long-running
 * consumer task. ToTrace echoes the message to the console, then enqueues it if it passes the
 * MinimumTraceLevel filter. The task drains the queue, appends each entry to the day's file and,
 * once per calendar day, deletes files older than LogsToKeep days. Start must run before ToTrace
 * because it creates the queue. Stop completes the queue and waits up to five minutes for it to
 * drain.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Collection = System.Collections.Concurrent.BlockingCollection<System.Tuple<System.Diagnostics.TraceLevel, string, string, System.Exception>>;

namespace ZALDETIX.LyncFEService.Common
{
    [Localizable(false)]
    public class FileLogging
    {
        public TraceLevel MinimumTraceLevel { get; set; }
        public int LogsToKeep { get; set; }

        private readonly Int32 _processId = Process.GetCurrentProcess().Id;
        private DateTime _timestamp;
        private Collection _collection;
        private Task _task;
        private Int32 _lineCounter;
        private string LoggingPath { get; set; }

        public FileLogging()
        {
            MinimumTraceLevel = TraceLevel.Verbose;
            LogsToKeep = 14;

            // The folder sits under the common application data folder and depends on the entry
            // assembly's company attribute.
            LoggingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AssemblyInfo.Company, "ZALDETIX", "Logs");
        }

        public void Start()
        {
            if (_task != null)
                return;

            LoggingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AssemblyInfo.Company, "ZALDETIX", "Logs");
            _timestamp = DateTime.MinValue;
            _collection = new Collection();
            // The task is created unstarted, so the starting message below is queued before the
            // consumer begins draining.
            _task = new Task(ProcessErrorCollection, TaskCreationOptions.LongRunning);

            ToTrace(TraceLevel.Warning, ToString(), "Starting trace logging. Path:" + LoggingPath);
            _task.Start();
        }

        public void Stop()
        {
            if (_task == null)
                return;

            ToTrace(TraceLevel.Warning, ToString(), "Stopping trace logging. Path:" + LoggingPath);
            _collection.CompleteAdding();
            // If draining takes longer than five minutes, _task is cleared anyway; a later Start
            // builds a fresh queue and task.
            _task.Wait(TimeSpan.FromMinutes(5));
            _task = null;
        }

        public void ToTrace(TraceLevel level, string source, string message, Exception exception = null)
        {
            ShowMessageInConsole(level, message, exception);

            if (MinimumTraceLevel == TraceLevel.Off)
                return;

            // TraceLevel runs Off=0, Error=1, Warning=2, Info=3, Verbose=4, and an entry is kept
            // when its level is at or below the minimum. For example, minimum Warning keeps Error
            // and Warning but drops Info. Checking IsAddingCompleted skips entries after Stop
            // instead of adding to a completed collection.
            if (MinimumTraceLevel >= level && !_collection.IsAddingCompleted)
                _collection.Add(new Tuple<TraceLevel, string, string, Exception>(level, source, message, exception));
        }

        /// <summary>
        /// This overload writes nothing to the console and records an empty source.
        /// </summary>
        public void ToTrace(TraceLevel level, string message)
        {
            if (MinimumTraceLevel == TraceLevel.Off)
                return;

            if (MinimumTraceLevel >= level && !_collection.IsAddingCompleted)
                _collection.Add(new Tuple<TraceLevel, string, string, Exception>(level, "", message, null));
        }

        private void ShowMessageInConsole(TraceLevel level, string message, Exception ex)
        {
            var defaultColor = Console.ForegroundColor;
            var color = defaultColor;

            if (level == TraceLevel.Error)
                color = ConsoleColor.Red;
            else if (level == TraceLevel.Warning)
                color = ConsoleColor.Yellow;

            Console.ForegroundColor = color;

            if (ex == null)
                Console.WriteLine($"{message}");
            else
                Console.WriteLine($"{message} {ex}");

            Console.ForegroundColor = defaultColor;
        }

        private void ProcessErrorCollection()
        {
            // _timestamp starts at MinValue, so a cleanup pass runs before the first entry is
            // written.
            RollAndDeleteTraceLogs();

            foreach (var item in _collection.GetConsumingEnumerable())
            {
                WriteEntryToLog(item.Item1, item.Item2, item.Item3, item.Item4);
                // The cleanup check runs after every entry but returns at once until the date
                // changes. Its own ToTrace calls enqueue further entries onto the queue this loop
                // is draining.
                RollAndDeleteTraceLogs();
            }
        }

        private void RollAndDeleteTraceLogs()
        {
            if (_timestamp.Date == DateTime.Today)
                return;

            // _timestamp stays unset here, so the check repeats after later entries once
            // WriteEntryToLog has created the folder.
            if (!Directory.Exists(LoggingPath))
                return;

            try
            {
                _timestamp = DateTime.Now;
                // With LogsToKeep 14, a file whose name date is 14 or more days before today is
                // deleted, while one 13 days old is kept.
                var logFilesToKeep = _timestamp.Date - TimeSpan.FromDays(LogsToKeep);

                // The second dot-separated part of the name is taken as the date, matching the
                // names WriteEntryToLog builds. A .log name without such a part makes the pass
                // throw into the outer catch. Because _timestamp is already set, no retry happens
                // that day.
                var fullnames = Directory.EnumerateFiles(LoggingPath, "*", SearchOption.TopDirectoryOnly)
                    .Select(@file => new { file, filename = Path.GetFileName(@file) })
                    .Where(c => (c.file.EndsWith(".log")))
                    .Select(c => new{ c, parts = c.filename.Split('.')})
                    .Select(c => new{ FilePath = c.c.file, Date = c.parts[1]});

                var historical = fullnames
                    .Select(@file => new { file, date = DateTime.ParseExact(@file.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture) })
                    .Where(c => c.date <= logFilesToKeep)
                    .Select(c => c.file.FilePath);

                var cleanedup = 0;
                // The query is lazy, so the folder listing and date parsing actually happen during
                // this loop.
                foreach (var filepath in historical)
                {
                    try
                    {
                        File.Delete(filepath);
                        cleanedup++;
                    }
                    catch (Exception ex)
                    {
                        ToTrace(TraceLevel.Error, ToString(), $"Type:{ex.GetType()}, Exception:{ex.Message}");
                    }
                }

                if (cleanedup > 0)
                    ToTrace(TraceLevel.Info, ToString(), $"{cleanedup} old log file(s) was deleted.");

            }
            catch (Exception ex)
            {
                ToTrace(TraceLevel.Error, ToString(), $"Type:{ex.GetType()}, Exception:{ex.Message}");
            }
        }

        private void WriteEntryToLog(TraceLevel level, string source, string message, Exception exception)
        {
            try
            {
                // The two-argument ToTrace passes an empty source, which this replacement handles.
                source = source.Replace("ZALDETIX.LyncFEService.", string.Empty);

                if (!Directory.Exists(LoggingPath))
                    Directory.CreateDirectory(LoggingPath);

                // The file name uses the local date at write time, so entries written after
                // midnight go to a new file.
                var path = Path.Combine(LoggingPath, $"RenroTec.{DateTime.Now.ToString("yyyy-MM-dd")}.log");
                var entry = $"{BaseEntry()}{level}\t{source}\t{message}{Environment.NewLine}";

                if (exception != null)
                    entry = $"{entry} Message:{exception.Message}{Environment.NewLine} Stacktrace:{exception.StackTrace}{Environment.NewLine}";

                File.AppendAllText(path, entry);
            }
            catch (Exception ex)
            {
                // Write failures go to System.Diagnostics.Trace rather than back onto the queue.
                Trace.WriteLine($"{ToString()} Type:{ex.GetType()}, Exception:{ex.Message} Stacktrace:{ex.StackTrace}", TraceLevel.Error.ToString());
            }
        }

        private string BaseEntry()
        {
            // Fields are tab-separated: a zero-padded counter (42 becomes 0000000042), a local
            // timestamp with milliseconds, then the bracketed process id.
            return $"{GetLineCount():0000000000}\t{GetTimestamp()}\t[{GetProcessId()}]\t";
        }


        private Int32 GetLineCount()
        {
            // The counter belongs to the instance and is never reset by Start or by the daily
            // roll.
            return Interlocked.Increment(ref _lineCounter);
        }

        private static string GetTimestamp()
        {
            return $"{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff")}";
        }

        private Int32 GetProcessId()
        {
            return _processId;
        }
    }
}
