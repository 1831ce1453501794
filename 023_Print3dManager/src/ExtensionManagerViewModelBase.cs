using GalaSoft.MvvmLight;
using Print3dViewModel;
using Print3dManager.Resources;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Print3dManager
{
    using Print3d = Zendeno;

    public abstract class ExtensionManagerViewModelBase : ViewModelBase, IPendingChangeTracker
    {
        public ObservableCollection<ExtensionViewModel> Conflicts { get; } = new ObservableCollection<ExtensionViewModel>();

        protected ExtensionManagerViewModelBase(Print3dViewModel.IView view)
        {
            View = view;
        }

        private string _conflictMessage = null;

        /// <summary>
        /// This is the running sum of +1 and -1 deltas from the trackers; PendingChanges is true
        /// only while the sum is positive.
        /// </summary>
        private int _pendingChangeCount = 0;

        public Print3dViewModel.IView View { get; }

        public bool PendingChanges
        {
            get => (_pendingChangeCount > 0);
        }

        /// <summary>
        /// Tracks the state of pending changes.
        /// </summary>
        /// <param name="changeCountDelta">
        /// A positive number if the change count should be incremented, a negative number
        /// if the change count should be decremented. The design intent is that this function
        /// is passed an argument of 1 or -1. Clients must ensure to use equal amounts of 'add' and
        /// 'subtract' invocations.
        /// </param>
        public void TrackChanges(int changeCountDelta)
        {
            // Conflicts are recomputed after every change.
            _pendingChangeCount += changeCountDelta;
            RaisePropertyChanged("PendingChanges");

            UpdateConflicts();
        }

        protected void ResetChanges()
        {
            // Subtracting the current count brings it back to zero and still raises the
            // notifications.
            TrackChanges(-_pendingChangeCount);
        }

        public string ConflictMessage
        {
            get => _conflictMessage;
            private set
            {
                _conflictMessage = value;
                RaisePropertyChanged("ConflictMessage");
            }
        }
        
        /// <summary>
        /// Writes a header, then one indented line per conflict, formatted with the manager's UI
        /// culture.
        /// </summary>
        private static string CreateConflictMessage(IEnumerable<ExtensionViewModel> conflicts)
        {
            var x = new StringBuilder();
            x.Append(ExtensionManager.ConflictListHeader);

            foreach (var extension in conflicts)
            {
                x.AppendLine();

                var d = string.Format(Print3d.Manager.CurrentUICulture, ExtensionManager.ExtensionDescriptionTitle, extension.Name, extension.Version);

                x.Append("    "  + d);
            }

            return x.ToString();
        }

        private void UpdateConflicts()
        {
            var conflicts = GetConflicts();
            // The collection is rebuilt only when its items or their order differ, which avoids
            // needless notifications. The message is null when there are no conflicts.
            if (!Conflicts.SequenceEqual(conflicts))
            {
                Print3dViewModel.ViewModelHelper.ResetObservableCollection(Conflicts, conflicts);
                ConflictMessage = conflicts.Any() ? CreateConflictMessage(conflicts) : null;
            }
        }

        public abstract IEnumerable<ExtensionViewModel> GetConflicts();
    }
}
