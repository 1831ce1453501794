/*
 * Top-level view model for the extension list. It loads ExtensionManagerModel, wraps each
 * extension in an ExtensionViewModel and exposes the global "extensions used" switch. Edits are
 * counted through the base class's TrackChanges, which also recomputes conflicts on every change.
 * GetPendingChanges packs only the values that differ from the loaded state into parameters for
 * ExtensionChange.Apply.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Print3dViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Print3dManager
{
    public sealed class ExtensionManagerViewModel : ExtensionManagerViewModelBase, IExtensionChangeTracker
    {
        public ExtensionManagerViewModel(Print3dViewModel.IView view) :
            base(view)
        {
        }

        public ExtensionManagerModel Model { get; } = new ExtensionManagerModel();

        /// <summary>
        /// Gets the list of extensions to display.
        /// </summary>
        public ObservableCollection<ExtensionViewModel> Extensions { get; } = new ObservableCollection<ExtensionViewModel>();

        public bool AreExtensionsUsed
        {
            get => Model.AreExtensionsUsedCurrent;
            set
            {
                Model.AreExtensionsUsedCurrent = value;

                RaisePropertyChanged("AreExtensionsUsed");

                // +1 when the switch now differs from its loaded value, -1 when it matches it
                // again.
                TrackChanges((Model.AreExtensionsUsedCurrent != Model.AreExtensionsUsedOriginal) ? 1 : -1);
            }
        }

        /// <summary>
        /// Invoked with an extension's id when that extension's Assigned callback runs.
        /// </summary>
        public Action<Guid> ExtensionAssigned { get; set; }

        /// <summary>
        /// Reloads the model, updating the <see cref="Extensions"/> list in the process.
        /// </summary>
        /// <param name="cancel">
        /// Allows the task to be cancelled.
        /// </param>
        public void Refresh(CancellationToken cancel)
        {
            // Model loading runs on the calling thread; only the collection update below is handed
            // to the view.
            Model.Initialize(View.ServerHost, View.ServerPort);

            var extensionViewModels = new List<ExtensionViewModel>(Model.Extensions.Count);

            foreach (var extension in Model.Extensions)
            {
                var extensionViewModel = new ExtensionViewModel(this, extension);
                // The lambda reads ExtensionAssigned when it is invoked, so the handler may be set
                // after Refresh.
                extensionViewModel.Assigned = () => ExtensionAssigned(extension.Id);
                extensionViewModels.Add(extensionViewModel);
            }
            
            // The collection swap and the counter reset are handed to the view's RunAsync; the
            // reset zeroes the pending count, which was accumulated through the view models now
            // replaced.
            View.RunAsync(() =>
            {
                ViewModelHelper.ResetObservableCollection(Extensions, extensionViewModels);
                ResetChanges();

                // Update the listeners; hopefully resetting the observable collection
                // is not causing reentrancy issues to arise.
                RaisePropertyChanged("AreExtensionsUsed");
            });
        }

        public ExtensionManagerElevatedParameters GetPendingChanges()
        {
            // AreExtensionUsed stays null unless the switch changed; for example, loaded false and
            // now true gives true. Extensions lists only entries whose flag differs from the
            // original, and their assignment lists are not set here.
            return new ExtensionManagerElevatedParameters 
            {
                ApplyData = new ExtensionManagerApplyData
                {
                    AreExtensionUsed = 
                        (AreExtensionsUsed != Model.AreExtensionsUsedOriginal)
                        ? (bool?)AreExtensionsUsed
                        : null,
                    Extensions = Extensions.Where(e => e.IsEnabled != e.Model.IsEnabledOriginal)
                                    .Select(e => new ExtensionApplyData { Id = e.Model.Id, IsEnabled = e.IsEnabled })
                                    .ToArray()
                },
                ServerHost = View.ServerHost,
                ServerPort = View.ServerPort
            };
        }

        public override IEnumerable<ExtensionViewModel> GetConflicts()
        {
            // Matches the ids the model reports as conflicting against the displayed extensions;
            // the base class calls this after each tracked change to rebuild Conflicts.
            var conflictingIds = Model.GetConflictingIds();
            return Extensions.Where(e => conflictingIds.Contains(e.Model.Id)).ToArray();
        }
    }
}
