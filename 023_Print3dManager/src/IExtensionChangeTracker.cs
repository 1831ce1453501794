/*
 * Contract for getting pending extension changes as parameters and for refreshing state with
 * cancellation.
 */
namespace Print3dManager
{
    using System.Threading;

    public interface IExtensionChangeTracker
    {
        ExtensionManagerElevatedParameters GetPendingChanges();

        void Refresh(CancellationToken cancellationToken);
    }
}
