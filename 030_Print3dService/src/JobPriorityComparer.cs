/*
 * Orders job tuples by snapshot Priority, smaller value first, and breaks ties by submit time,
 * earlier first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Print3dService
{
    internal sealed class JobPriorityComparer : IComparer<Tuple<JobStateSnapshot, Job>>
    {
        public static IComparer<Tuple<JobStateSnapshot, Job>> Singleton { get; } = new JobPriorityComparer();

        private JobPriorityComparer ()
        {
        }

        public int Compare(Tuple<JobStateSnapshot, Job> x, Tuple<JobStateSnapshot, Job> y)
        {
            int result = x.Item1.Priority.CompareTo(y.Item1.Priority);
            if (result != 0)
            {
                return result;
            }

            // For equal priorities, the job that was submitted first compares as less.
            return x.Item2.SubmitUtcTime.CompareTo(y.Item2.SubmitUtcTime);
        }
    }
}
