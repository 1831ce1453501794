/*
 * Keeps a per-file progress log for a download of build attachments, guarded by a lock, and
 * renders it as an XML log. SetFiles marks every name as pending. The Mark methods then move a
 * file through downloading, downloaded or failed, and SetGeneralFailure records a failure not tied
 * to any one file. Reset clears both. AnyErrors checks both kinds of failure, and ToString turns
 * the current snapshot into Log entries, each tagged with the attachment-name meter.
 */
namespace Print3dService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Nordeno.Globalization;
    using Print3d.Schemas;

    /// <summary>
    /// Class used to log progress when downloading files (not yet parsed).
    /// The class will remember files already reported, reuse existing information if the information to be reported hasn't changed.
    /// </summary>
    internal sealed class DownloadFileLog
    {
        // Keyed by attachment name;
        IDictionary<string, FileStatus> _files;
        /// <summary>
        /// Null or empty means no general failure; AnyErrors and ToString only act on a non-empty
        /// value.
        /// </summary>
        string _generalFailure;
        /// <summary>
        /// Taken by every member that reads or replaces _files.
        /// </summary>
        readonly object _thisLock = new object();

        // This is a read only constant sensor
        static readonly MeterDefinitions _logEntrySensors = new MeterDefinitions()
        {
            count = "1",
            Meter = new MeterDefinition[]
            {
                new MeterDefinition
                {
                    // This id must match the meter name that ToString puts on each entry, which
                    // links the entry to its attachment name.
                    id = "BP.Build.Attachment.Name",
                    name = Localization.LOCALIZE("Build Attachment Name"),
                    type = MeterType.@string
                }
            }
        };

        public void Reset()
        {
            lock (this._thisLock)
            {
                // With _files null, ToString goes back to reporting the single "Getting list of
                // files..." entry.
                this._files = null;
                this._generalFailure = null;
            }
        }

        public void SetFiles(IEnumerable<string> fileNames)
        {
            var fileStatus = new FileStatus
            {
                Timestamp = DateTime.UtcNow,
                Type = LogEntryType.Normal,
                StatusMessage = Localization.LOCALIZE("Pending..."),
            };

            // Names are compared ignoring case, so a later Mark call with different casing updates
            // the same entry, and two names that differ only by case make ToDictionary throw. The
            // dictionary is built outside the lock and swapped in whole.
            var dict = fileNames.ToDictionary(
                f => f,
                f => fileStatus,
                StringComparer.OrdinalIgnoreCase);

            lock (this._thisLock)
            {
                this._files = dict;
            }
        }

        public bool AnyErrors
        {
            get
            {
                lock (this._thisLock)
                {
                    // True when a non-empty general failure is set or any file is in the Error
                    // state.
                    return !string.IsNullOrEmpty(this._generalFailure) || (this._files != null && this._files.Any(f => f.Value.Type == LogEntryType.Error));
                }
            }
        }

        public void MarkFileAsDownloading(string fileName)
        {
            lock (this._thisLock)
            {
                // The Mark methods need SetFiles to have run, because indexing a null _files
                // throws; a name not passed to SetFiles is added as a new entry rather than
                // rejected.
                this._files[fileName] = new FileStatus
                {
                    Timestamp = DateTime.UtcNow,
                    Type = LogEntryType.Normal,
                    StatusMessage = Localization.LOCALIZE("Downloading..."),
                };
            }
        }

        public void MarkFileAsDownloaded(string fileName)
        {
            lock (this._thisLock)
            {
                this._files[fileName] = new FileStatus
                {
                    Timestamp = DateTime.UtcNow,
                    Type = LogEntryType.Normal,
                    StatusMessage = Localization.LOCALIZE("Downloaded."),
                };
            }
        }

        public void MarkFileAsFailed(string fileName, string errorMessage)
        {
            lock (this._thisLock)
            {
                // The Error type set here is what AnyErrors checks and what the logged entry
                // reports.
                this._files[fileName] = new FileStatus
                {
                    Timestamp = DateTime.UtcNow,
                    Type = LogEntryType.Error,
                    StatusMessage = errorMessage,
                };
            }
        }

        public void SetGeneralFailure(string errorMessage)
        {
            this._generalFailure = errorMessage;
        }

        struct FileStatus
        {
            public DateTime Timestamp { get; set; }
            public LogEntryType Type { get; set; }
            public string StatusMessage { get; set; }
        }

        // Override Object.ToString so logger can serialize the report
        public override string ToString()
        {
            LogEntry[] logEntries;

            lock (_thisLock)
            {
                // When _files is null, a single progress entry is reported in place of the file
                // list.
                var logEntryList = _files != null 
                    ? _files.Select(f =>
                        new LogEntry
                        {
                            time = f.Value.Timestamp,
                            type = f.Value.Type,
                            message = f.Value.StatusMessage,
                            source = Configuration.LogEntrySource,
                            Meters = new MeterValues
                            {
                                count = "1",
                                Value = new[] { new MeterValuesValue { meter = "BP.Build.Attachment.Name", Value = f.Key } }
                            }
                        })
                    : new[]
                        {
                            new LogEntry
                            {
                                time = DateTime.UtcNow,
                                type = LogEntryType.Normal,
                                message = Localization.LOCALIZE("Getting list of files..."),
                                source = Configuration.LogEntrySource
                            }
                        };

                // A general failure is appended after the file entries as one extra error entry,
                // so three files plus a failure give a count of "4".
                if (!string.IsNullOrEmpty(this._generalFailure))
                {
                    logEntryList = logEntryList.Concat(
                        new[]
                        {
                            new LogEntry
                            {
                                time = DateTime.UtcNow,
                                type = LogEntryType.Error,
                                message = this._generalFailure,
                                source = Configuration.LogEntrySource
                            }
                        });
                }

                // Select and Concat are lazy, so materializing the entries here, inside the lock,
                // keeps the dictionary from being read after the lock is released.
                logEntries = logEntryList.ToArray();
            }

            var log = new Log
            {
                Meters = _logEntrySensors,
                Entries = new LogEntries
                {
                    count = logEntries.Count().ToString(CultureInfo.InvariantCulture),
                    Entry = logEntries
                }
            };

            return Zendeno.XmlSerialization.SaveObjectToXmlString(log);
        }
    }
}
