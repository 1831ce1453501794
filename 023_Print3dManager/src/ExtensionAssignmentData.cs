/*
 * Serializable pair of an id and an enabled flag for one changed assignment.
 */
namespace Print3dManager
{
    using System;

    [Serializable]
    public struct ExtensionAssignmentData
    {
        public Guid Id;
        public bool IsEnabled;
    }
}
