using Nordeno;
using Nordeno.CodeMaintenance;
using Nordeno.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zendeno
{
    [Flags]
    public enum LogDestinations : uint
    {
        None = 0,
        File = 1 << 0,
        Console = 1 << 1,
        DebugOutput = 1 << 2,
    }

    public sealed class Log : LogBase, IDisposable
    {
        #region Construction

        /// <summary>
        /// Create log instance.
        /// </summary>
        /// <param name="mutexName">Mutex name.</param>
        /// <param name="mutexSecurity">Mutex security.</param>
        public Log(string mutexName, MutexSecurity mutexSecurity = null)
        {
            _mutexName = mutexName;
            if (mutexSecurity is null)
                _mutex = new Mutex(false, _mutexName);
            else
                _mutex = new Mutex(false, _mutexName, out bool _, mutexSecurity);
        }

        /// <summary>
        /// Static construction.
        /// </summary>
        static Log()
        {
            // Per-thread builder, so concurrent formatting never shares one; it is cleared before
            // each use.
            _buffer = new ThreadLocal<StringBuilder>(() => new StringBuilder(256)); // local buffer for string formatting

            _culture = CultureInfo.InvariantCulture; // all formatting is in invariant culture

            _headerEncoding = new UTF8Encoding(true, true); // header with signature, throw on invalid characters
            // No signature here, so StreamWriter never emits one itself; AppendToFile decides when
            // the header is written.
            _encoding = new UTF8Encoding(false, true); // content without signature, throw on invalid characters

            using (System.Diagnostics.Process me = System.Diagnostics.Process.GetCurrentProcess()) // process identification
            {
                // Pads to at least four digits, e.g. 42 becomes "0042"; longer ids are kept whole.
                _processId = string.Format(_culture, "{0:0000}", me.Id);
                _processAndAppDomain = string.Format(_culture, "{0}:{1}#{2}", me.ProcessName, AppDomain.CurrentDomain.FriendlyName, AppDomain.CurrentDomain.Id);
            }
        }

        #endregion

        #region Fields

        // Config
        private readonly string _mutexName; // mutex name (serialize write)
        private readonly Mutex _mutex; // mutex (serialize write)
        private string _path; // log file path
        private StreamWriterWithFormatProvider _writer; // log file output
        private LogDestinations _destinations; // log destinations
        /// <summary>
        /// Casting -1 sets every bit, so HasFlag passes for any level.
        /// </summary>
        private LogLevel _levels = unchecked((LogLevel)(-1)); // all levels are active by default

        private int _maxRecordsPerSingleProcessing; // number of items to process have been a single task

        // Processing
        private readonly ConcurrentQueue<Record> _pendingRecords = new ConcurrentQueue<Record>(); // records to be processed
        private readonly CancellationTokenSource _writerTaskCts = new CancellationTokenSource(); // writer task cancelator
        private readonly ConcurrentExclusiveSchedulerPair _writerTaskScheduler = new ConcurrentExclusiveSchedulerPair(); // writer task scheduler
        private DateTime _lastRecordTimestamp; // last processed record timestamp
        private int _outOfOrderRecords; // number of records come out-of-order (by timestamp)

        // Threads
        private static readonly ThreadLocal<StringBuilder> _buffer; // buffer for string formatting

        // Process
        private static readonly string _processId; // process id
        private static readonly string _processAndAppDomain; // process name and application domain

        // Formatting
        private static readonly CultureInfo _culture; // formatting culture
        private static readonly Encoding _headerEncoding; // file header encoding
        private static readonly Encoding _encoding; // file content encoding
        #endregion

        #region Internal

        /// <summary>
        /// Convert log level to string.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <returns>Level string.</returns>
        private static string LevelString(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.FatalError:
                    return "FATAL";
                case LogLevel.Error:
                    return "ERROR";
                case LogLevel.Warning:
                    return "WARN";
                case LogLevel.Info:
                    return "INFO";
                case LogLevel.Trace:
                    return "TRACE";
                case LogLevel.Debug:
                    return "DEBUG";
                default:
                    // Combined or unknown levels throw here, which during processing leads to
                    // FailFast.
                    throw new LogicErrorException(string.Format("Invalid log level: {0}", level));
            }
        }

        /// <summary>
        /// Format record message as it is appended to log.
        /// </summary>
        /// <param name="record">A record.</param>
        /// <returns>Formatted message.</returns>
        private static string FormatMessage(Record record)
        {
            DateTime ts = record.Timestamp;

            StringBuilder buffer = _buffer.Value;
            buffer.Clear();
            buffer.AppendFormat(_culture, "{0:0000}-{1:00}-{2:00}", ts.Year, ts.Month, ts.Day);
            buffer.Append('\t');
            buffer.AppendFormat(_culture, "{0:00}:{1:00}:{2:00}.{3:000}", ts.Hour, ts.Minute, ts.Second, ts.Millisecond);
            buffer.Append('\t');

            buffer.Append(_processId);
            // Thread id is padded to three digits, e.g. 7 becomes ":007".
            buffer.AppendFormat(_culture, ":{0:000}", record.ManagedThreadId);
            buffer.Append('\t');

            buffer.Append(_processAndAppDomain);
            buffer.Append('\t');

            buffer.Append(LevelString(record.Level));
            buffer.Append('\t');

            buffer.Append(record.Message);

            return buffer.ToString();
        }

        /// <summary>
        /// Process a log message.
        /// </summary>
        /// <param name="message">A message.</param>
        private void AppendToFile(string message)
        {
            // The file is shared with other processes that take the same named mutex, so seek to
            // the end before each batch's first write to land after their data. A length of zero
            // means a new or emptied file, which alone gets the UTF-8 signature.
            if (_writer.BaseStream.Seek(0, SeekOrigin.End) == 0)
            {
                byte[] preamble = _headerEncoding.GetPreamble();
                if (preamble.Length != 0)
                    _writer.BaseStream.Write(preamble, 0, preamble.Length);
            }

            _writer.WriteLine(message);
        }

        /// <summary>
        /// Process log records. Terminate process on failure.
        /// </summary>
        private void ProcessRecordsOrDie()
        {
            try
            {
                ProcessRecords();
            }
            catch (Exception e)
            {
                // Any write failure, including an invalid level or encoding error, terminates the
                // process rather than losing records silently.
                EnvironmentEx.FailFast(string.Format("Error writing to \"{0}\".", _path), e);
            }
        }

        /// <summary>
        /// Process log records.
        /// </summary>
        private void ProcessRecords()
        {
            try
            {
                // A named mutex serializes writes across every process using the same name. An
                // AbandonedMutexException still grants ownership (the previous owner exited
                // without releasing it), so processing goes on and the finally block releases it.
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }

            try
            {
                // Gather records (ordered by timestamp)

                List<Record> records = new List<Record>(_maxRecordsPerSingleProcessing);
                // Drain everything queued so far into one batch; records added meanwhile are
                // picked up by their own task.
                while (_pendingRecords.TryDequeue(out Record record)) // concurrent queue doesn't keep FIFO order
                    records.Add(record);
                if (!records.Any())
                    return;
                // Records from several threads are sorted by timestamp before writing. List.Sort
                // is unstable, so records with equal timestamps may swap.
                records.Sort(RecordComparer.Default); // order by timestamp

                // Process records

                foreach (var record in records)
                {
                    // format

                    string m = null;
                    // Console gets only the raw message, so formatting is skipped when Console is
                    // the only destination.
                    if ((_destinations & (LogDestinations.File | LogDestinations.DebugOutput)) != 0)
                        m = FormatMessage(record);

                    // write to output

                    if (_destinations.HasFlag(LogDestinations.DebugOutput))
                        System.Diagnostics.Trace.WriteLine(m);

                    if (_destinations.HasFlag(LogDestinations.File))
                        AppendToFile(m);

                    if (_destinations.HasFlag(LogDestinations.Console))
                        Console.WriteLine(record.Message);

                    // count timestamp inconsistency (if any)

                    if (record.Timestamp > _lastRecordTimestamp)
                    {
                        _lastRecordTimestamp = record.Timestamp;
                    }
                    else if (record.Timestamp < _lastRecordTimestamp)
                    {
                        ++_outOfOrderRecords;
                    }
                }

                // flush destinations

                if (_destinations.HasFlag(LogDestinations.File))
                {
                    // Flushed once per batch, not per record.
                    if (FlushToDisk)
                        _writer.FlushToDisk();
                    else
                        _writer.Flush();
                }

                // update stats

                if (records.Count > _maxRecordsPerSingleProcessing)
                    _maxRecordsPerSingleProcessing = records.Count;
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Add a record to queue.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <param name="message">Log message.</param>
        private void AddRecordInternalAsync(LogLevel level, string message)
        {
            Record record = new Record
            {
                Timestamp = DateTime.Now,
                ManagedThreadId = Thread.CurrentThread.ManagedThreadId,
                Level = level,
                Message = message,
            };

            _pendingRecords.Enqueue(record); // concurrent queue doesn't keep FIFO order

            // Enqueue initialized processing task if request is not cancelled

            Task.Factory.StartNew(ProcessRecordsOrDie, _writerTaskCts.Token, TaskCreationOptions.None, _writerTaskScheduler.ExclusiveScheduler);
        }

        #endregion

        #region LogBase

        /// <summary>
        /// Add a record.
        /// </summary>
        /// <param name="level">Level.</param>
        /// <param name="message">A message.</param>
        public override void AddRecord(LogLevel level, string message)
        {
            // Filtering happens on the caller's thread, so rejected records are never queued.
            if (_destinations != LogDestinations.None && _levels.HasFlag(level))
                AddRecordInternalAsync(level, message);
        }

        /// <summary>
        /// Add a record with format application.
        /// </summary>
        /// <param name="level">Level.</param>
        /// <param name="format">Format specifier.</param>
        /// <param name="args">Arguments.</param>
        public override void AddRecord(LogLevel level, string format, params object[] args)
        {
            if (_destinations != LogDestinations.None && _levels.HasFlag(level))
                AddRecordInternalAsync(level, string.Format(_culture, format, args));
        }

        #endregion

        #region Record

        /// <summary>
        /// Logger record.
        /// </summary>
        private struct Record
        {
            public DateTime Timestamp;
            public int ManagedThreadId;
            public LogLevel Level;
            public string Message;
        }

        /// <summary>
        /// Record comparer.
        /// </summary>
        private struct RecordComparer : IComparer<Record>
        {
            public static readonly RecordComparer Default = new RecordComparer();

            /// <summary>
            /// Compare records by timestamp.
            /// </summary>
            /// <param name="x">First record.</param>
            /// <param name="y">Second record.</param>
            /// <returns>Comparison result.</returns>
            public int Compare(Record x, Record y)
            {
                return x.Timestamp.CompareTo(y.Timestamp);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Close log instance.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Close log instance.
        /// </summary>
        public void Close()
        {
            // The order matters: stop new tasks, let started ones finish, then drain leftovers on
            // this thread. The mutex is closed last because ProcessRecords still needs it.
            _writerTaskCts.Cancel();
            try
            {
                _writerTaskScheduler.Complete();
                _writerTaskScheduler.Completion.Wait();
            }
            catch (AggregateException e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }

            // Writes records whose tasks were cancelled before running.
            ProcessRecordsOrDie();

            if (_writer != null)
            {
                _writer.Close();
                _writer = null;
            }

            _mutex.Close();
        }

        #endregion

        #region Destinations

        /// <summary>
        /// Open log for file output.
        /// </summary>
        /// <param name="path">Log file path.</param>
        public void OpenFile(string path)
        {
            _path = path;
            // OpenOrCreate keeps existing content. Shared write access lets other processes append
            // to the same file under the same mutex.
            _writer = new StreamWriterWithFormatProvider(_culture, new FileStream(_path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete), _encoding);
            // File output is enabled only after the writer exists, since ProcessRecords uses
            // _writer whenever this flag is set.
            _destinations |= LogDestinations.File;
        }

        /// <summary>
        /// Log file path.
        /// </summary>
        public string Path => _path;

        /// <summary>
        /// Flush log records to disk.
        /// </summary>
        public bool FlushToDisk { get; set; } = false;

        /// <summary>
        /// Mutex name.
        /// </summary>
        public string MutexName => _mutexName;

        /// <summary>
        /// Log levels.
        /// </summary>
        public LogLevel Levels { get => _levels; set => _levels = value; }

        /// <summary>
        /// Log destinations.
        /// </summary>
        public LogDestinations Destinations { get => _destinations; set => _destinations = value; }

        #endregion
    }
}
