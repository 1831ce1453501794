/*
 * Delivers progress reports in index order from 0, even when they arrive out of order, and raises
 * Completed once every index below the count given to SetCompleted has reached ProgressChanged. A
 * report that arrives early waits in a sorted list until the gap before it is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Print3dService
{
    internal sealed class DriverOperationObserver
    {
        private int _lastReportedProgressIndex = -1;
        private int _lastExpectedProgressIndex = -1;
        private readonly SortedList<int, string> _pendingProgressReports = new SortedList<int, string>();

        public Action<string> ProgressChanged { get; set; }
        public Action Completed { get; set; }

        /// <summary>
        /// For reports 1, 0, 2: report 1 waits, 0 is raised and then drains 1 from the list, and 2
        /// is raised directly; a later SetCompleted(3) finds expected 2 equal to last 2 and
        /// completes. Repeating a waiting index makes SortedList.Add throw.
        /// </summary>
        public void ReportProgress(int index, string report)
        {
            if (_lastReportedProgressIndex != index - 1)
            {
                _pendingProgressReports.Add(index, report);
                return;
            }

            string nextReport = report;
            _lastReportedProgressIndex = index;
            while (true)
            {
                ProgressChanged(nextReport);
                if (_pendingProgressReports.Count == 0)
                {
                    break;
                }
                var next = _pendingProgressReports.First();
                if (next.Key != (_lastReportedProgressIndex + 1))
                {
                    break;
                }
                _pendingProgressReports.RemoveAt(0);
                nextReport = next.Value;
                _lastReportedProgressIndex++;
            }

            CheckForCompletion();
        }

        public void SetCompleted(int index)
        {
            // SetCompleted(0) with nothing reported sets -1, which matches the initial -1, so
            // Completed fires at once.
            _lastExpectedProgressIndex = index - 1;
            CheckForCompletion();
        }

        private void CheckForCompletion()
        {
            if (_lastExpectedProgressIndex == _lastReportedProgressIndex)
            {
                Completed();
            }
        }
    }
}
