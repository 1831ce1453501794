/*
 * Contract exposing whether changes are pending, updated through integer change-count deltas.
 */
namespace Print3dManager
{
    public interface IPendingChangeTracker
    {
        bool PendingChanges { get; }

        void TrackChanges(int changeCountDelta);
    }
}
