/*
 * Serializable value holding one extension's id, a nullable enabled flag, and its changed driver
 * and queue assignments.
 */
namespace Print3dManager
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public struct ExtensionApplyData
    {
        public Guid Id;
        public bool? IsEnabled;
        public IEnumerable<ExtensionAssignmentData> ChangedDriverAssignments;
        public IEnumerable<ExtensionAssignmentData> ChangedQueueAssignments;
    }
}
