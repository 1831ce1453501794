/*
 * Persists a job's device states as numbered XML files in the job's device-state file batch, and
 * reads them back in order. AddDeviceState first finds the highest-numbered file in storage, once
 * per recorder. It then writes a new file only when the status differs from the last recorded one
 * or the report carries log entries. Index and status are stored in each file name, so scanning
 * needs no XML reads, while timestamp, description and report go in the XML body. GetDeviceStates
 * reloads every file in full and returns the states sorted by index.
 */
namespace Print3dService
{
    using Zendeno;
    using Print3d.Schemas;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// This class deals with the recording/persisting/serializing of the <see cref="DeviceState" />'s into the State storage.
    /// </summary>
    /// <remarks>
    /// It uses the best strategy to avoid saving a State if no changes/additional information has be done to the State.
    /// </remarks>
    internal sealed class DeviceStateRecorder : IDisposable
    {
        private readonly Job _job;
        /// <summary>
        /// Null until LocateLastRecordInStorage runs. After that it holds the newest record's index
        /// and status, with Index 0 when storage had none, so it also marks the scan as done.
        /// </summary>
        private DeviceStateRecord? _lastRecord;

        public DeviceStateRecorder(Job job)
        {
            this._job = job;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Settings and file access both come from the job's queue, cast to IObjectContext.
        /// </summary>
        private Configuration Configuration => ((IObjectContext)this._job.Queue).Configuration;

        private IFileServer FileServer => ((IObjectContext)this._job.Queue).FileServer;

        private DeviceStateRecord NewRecord(DeviceStateDto deviceState)
        {
            // Needs _lastRecord to have been set by LocateLastRecordInStorage, since .Value throws
            // otherwise; a last index of 4 gives the new record index 5.
            int nextIndex = this._lastRecord.Value.Index + 1;
            IFileBatch fileBatch = this.FileServer.GetFileBatch(this._job, KnownFileBatch.DeviceStates, FileBatchAccess.Write); // We ignore Exists here, have to be created by now!

            // An index of 5 gives "5.<status>.xml", which LoadRecord later splits back into index
            // and status.
            string fileName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.xml", nextIndex, deviceState.Status);

            return new DeviceStateRecord
            {
                Index = nextIndex,
                Status = deviceState.Status,
                FilePath = Path.Combine(fileBatch.BaseDirectory, fileName),
                PersistentObject = new DeviceStateRecordPO
                {
                    Timestamp = deviceState.Timestamp,
                    Description = deviceState.Description,
                    Report = deviceState.Report,
                }
            };
        }

        /// <summary>
        /// Rebuilds index and status from the first two dot-separated parts of the file name,
        /// parsing the status case-insensitively; a name that doesn't fit makes int.Parse or
        /// Enum.Parse throw. With metadataOnly the XML body is not read and the persistent object
        /// is left empty.
        /// </summary>
        private static DeviceStateRecord LoadRecord(string filePath, bool metadataOnly = false)
        {
            var chunks = Path.GetFileName(filePath).Split('.');
            return new DeviceStateRecord
            {
                Index = int.Parse(chunks[0], CultureInfo.InvariantCulture),
                Status = (DeviceStatus)Enum.Parse(typeof(DeviceStatus), chunks[1], true),
                FilePath = filePath,
                PersistentObject = metadataOnly ? new DeviceStateRecordPO() : Zendeno.XmlSerialization.LoadObjectFromXmlFile<DeviceStateRecordPO>(filePath),
            };
        }

        private void SaveRecord(DeviceStateRecord record)
        {
            // The write is retried as configured and no backup copy is kept.
            var saveOptions = new Zendeno.XmlSerialization.SaveToFileOptions
            {
                AttemptDelay = Configuration.ReplaceFileAttemptDelay,
                Attempts = Configuration.ReplaceFileAttempts,
                CreateBackup = false,
                FlushToDisk = this.Configuration.FlushToDisk,
            };
            Zendeno.XmlSerialization.SaveObjectToXmlFile(record.FilePath, record.PersistentObject, saveOptions);
        }

        private void LocateLastRecordInStorage()
        {
            if (this._lastRecord.HasValue)
            {
                return;
            }

            // Starting from the default record (Index 0) means an absent or empty batch makes the
            // first new record index 1, and any stored file with a higher index replaces it.
            this._lastRecord = default(DeviceStateRecord);

            IFileBatch fileBatch = this.FileServer.GetFileBatch(this._job, KnownFileBatch.DeviceStates, FileBatchAccess.Read);
            if (!fileBatch.Exists)
            {
                return;
            }

            string[] allFiles = Directory.EnumerateFiles(fileBatch.BaseDirectory, "*.xml").ToArray();
            foreach (string filePath in allFiles)
            {
                // Only the file name is parsed here, so finding the newest record costs no XML
                // reads.
                var record = LoadRecord(filePath, true);
                if (this._lastRecord.Value.Index < record.Index)
                {
                    this._lastRecord = record;
                }
            }

            return;
        }

        public void AddDeviceState(DeviceState deviceState)
        {
            LocateLastRecordInStorage();

            // A repeated status with no log entries is not stored, so storage grows only on status
            // changes or reports worth keeping.
            if (this._lastRecord.Value.Status != deviceState.DeviceStateDto.Status || deviceState.DeviceStateReport.HasLogEntries())
            {
                var newRecord = NewRecord(deviceState.DeviceStateDto);
                // Keeping the new record in memory lets later indexes keep increasing without
                // rescanning storage.
                this._lastRecord = newRecord;
                SaveRecord(newRecord);
            }
        }

        public IEnumerable<DeviceStateDto> GetDeviceStates()
        {
            IFileBatch fileBatch = this.FileServer.GetFileBatch(this._job, KnownFileBatch.DeviceStates, FileBatchAccess.Read);
            if (!fileBatch.Exists)
            {
                return Enumerable.Empty<DeviceStateDto>();
            }

            string[] allFiles = Directory.EnumerateFiles(fileBatch.BaseDirectory, "*.xml").ToArray();
            // Files are listed eagerly but loaded lazily, so each XML body is read only when the
            // result is enumerated. Sorting by Index sets the order regardless of directory
            // listing order, and Order reports that index.
            return allFiles.Select(p => LoadRecord(p, false)).OrderBy(r => r.Index).Select(r => new DeviceStateDto
            {
                Timestamp = r.PersistentObject.Timestamp,
                Order = (uint)r.Index,
                Status = r.Status,
                Description = r.PersistentObject.Description,
                Report = r.PersistentObject.Report,
                LoadedJobId = this._job.Id,
            });
        }

        private struct DeviceStateRecord
        {
            public int Index { get; set; }

            public DeviceStatus Status { get; set; }

            public string FilePath { get; set; }

            public DeviceStateRecordPO PersistentObject { get; set; }
        }
    }
}
