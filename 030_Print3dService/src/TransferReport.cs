/*
 * Turns a job's file-transfer events into progress reports on its Transfer or TransferBack task.
 * Callers call StartTransfer, then StartFileTransfer, ReportFileProgress and FinishFileTransfer
 * for each file, then FinishTransfer. Each step updates shared byte counters, and most of them
 * call Update, which writes a localized description and a progress from 0 to 1 into the task's
 * report.
 */
using System;
using Nordeno.Globalization;
using Print3d.Reporting;
using Zendeno;

namespace Print3dService
{
    /// <summary>
    /// Reports the progress of a job's file transfer in the report of its transfer task.
    /// </summary>
    internal sealed class TransferReport
    {
        private readonly Job _job;
        private readonly JobTaskType _taskType;
        private string _currentFile;
        private long _finishedBytes;
        private long _currentFileBytes;
        /// <summary>
        /// -1 matches no computed percent, so the first unforced update always reports.
        /// </summary>
        private int _reportedPercent = -1;
        private bool _finished;

        public TransferReport(Job job, TransferDirection direction)
        {
            _job = job;
            _taskType = direction == TransferDirection.ToClient ? JobTaskType.TransferBack : JobTaskType.Transfer;
        }

        public int TotalFiles { get; private set; }

        public long TotalBytes { get; private set; }

        public void StartTransfer(int totalFiles, long totalBytes)
        {
            TotalFiles = totalFiles;
            TotalBytes = totalBytes;
            Update(true);
        }

        public void StartFileTransfer(string relativePath, long size)
        {
            _currentFile = relativePath;
            _currentFileBytes = 0;
            Update(true);
        }

        /// <summary>
        /// Reports the bytes of the current file transferred so far.
        /// </summary>
        public void ReportFileProgress(long processedBytes)
        {
            _currentFileBytes = processedBytes;
            Update(false);
        }

        public void FinishFileTransfer()
        {
            // Folds the file's last reported byte count into the finished total;
            // FinishFileTransfer sends no report of its own.
            _finishedBytes += _currentFileBytes;
            _currentFileBytes = 0;
        }

        public void FinishTransfer()
        {
            _currentFile = null;
            _finishedBytes = TotalBytes;
            _finished = true;
            Update(true);
        }

        private void Update(bool force)
        {
            // Adds the finished bytes to the current file's bytes and caps the result at 1: 400
            // finished and 150 current of 1000 gives 0.55, which is 55 percent. With no bytes to
            // transfer, progress is complete.
            var progress = TotalBytes > 0 ? Math.Min(1.0, (double)(_finishedBytes + _currentFileBytes) / TotalBytes) : 1.0;
            var percent = (int)(progress * 100);
            // Unforced reports reach the job only when the whole percent changes, so the task is
            // updated about once per percent.
            if (!force && percent == _reportedPercent)
                return;
            _reportedPercent = percent;

            var description = _finished ? Localization.LOCALIZE("Transferred.")
                : _currentFile != null ? string.Format(Localization.LOCALIZE("Transferring \"{0}\"..."), _currentFile)
                : Localization.LOCALIZE("Transferring files...");
            var report = new OperationReport(description) { Progress = progress }.ToString();
            _job.UpdateTask(_taskType, task => task.Report = report);
        }
    }
}
