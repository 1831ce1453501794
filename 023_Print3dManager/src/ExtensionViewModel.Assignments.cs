/*
 * Per-extension assignment editor. It builds a two-level tree of driver nodes and their queue
 * nodes from the owning ExtensionManagerViewModel's model, collects changed nodes into apply
 * parameters for that one extension, and reverts edits on cleanup. The abstract
 * ExtensionAssignmentViewModel is the node contract that both levels implement. Conflicts are
 * taken from the owner rather than computed here.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Nordeno.CodeMaintenance;
using Print3dViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Print3dManager
{
    /// <summary>
    /// This type provides a view model for queue per extension assignments.
    /// </summary>
    public sealed class ExtensionAssignmentManagerViewModel : ExtensionManagerViewModelBase, IExtensionChangeTracker
    {
        // It would be nicer to wrap all the events that make up a change into a single triggering event, but this
        // is outside the scope of this feature.

        readonly ExtensionManagerViewModel _owner;
        readonly ExtensionInformation _extension;

        public ExtensionAssignmentManagerViewModel(Print3dViewModel.IView view, ExtensionManagerViewModel owner, ExtensionInformation extension) :
            base(view)
        {
            _owner = owner;
            _extension = extension;
            // Top-level driver nodes are sorted by name here; queue nodes are already sorted
            // inside GetExtensionAssignments.
            ExtensionAssignments = new ObservableCollection<ExtensionAssignmentViewModel>(GetExtensionAssignments().OrderBy(i => i.Name));
        }

        /// <summary>
        /// Nodes write straight into model objects reached through the owner's
        /// ExtensionManagerModel, so edits are reverted here. Otherwise abandoned choices would
        /// stay in those objects, where a later assignment view would read them.
        /// </summary>
        public override void Cleanup()
        {
            DiscardChanges();
            base.Cleanup();
        }

        /// <summary>
        /// Gets the extension assignment hierarchy for the view extension.
        /// </summary>
        public IEnumerable<ExtensionAssignmentViewModel> ExtensionAssignments { get; }

        /// <summary>
        /// Walks both tree levels and splits changed nodes into driver and queue lists; for
        /// example, one toggled queue yields an empty driver list and one queue entry.
        /// </summary>
        public ExtensionManagerElevatedParameters GetPendingChanges()
        {
            var driverChanges = new List<ExtensionAssignmentData>();
            var queueChanges = new List<ExtensionAssignmentData>();

            foreach (var item in ExtensionAssignments.Cast<DriverExtensionAssignmentViewModel>())
            {
                if (item.TryGetPendingChanges(out var data))
                    driverChanges.Add(data);

                foreach (var child in item.Children)
                {
                    // Every child of a driver node is a queue node, so this cast holds.
                    var driverChild = (QueueExtensionAssignmentViewModel)child;

                    if (driverChild.TryGetPendingChanges(out data))
                        queueChanges.Add(data);
                }
            }

            // A single ExtensionApplyData is produced, carrying this extension's id and the two
            // lists; neither the global switch nor the extension's own IsEnabled is set here.
            var result =
                new ExtensionManagerElevatedParameters
                {
                    ServerHost = View.ServerHost,
                    ServerPort = View.ServerPort,
                    ApplyData = new ExtensionManagerApplyData
                    {
                        Extensions = new[] {
                            new ExtensionApplyData
                            {
                                ChangedDriverAssignments = driverChanges,
                                ChangedQueueAssignments = queueChanges,
                                Id = _extension.Id
                            }
                        }
                    }
                };

            return result;
        }

        /// <summary>
        /// This view is built from the owner's already loaded model and does not reload itself;
        /// calling Refresh throws.
        /// </summary>
        public void Refresh(CancellationToken cancellationToken)
        {
            // unused
            throw new LogicErrorException("Cannot refresh the view in the current context.");
        }

        /// <summary>
        /// Parent for the driver nodes; its Children become ExtensionAssignments.
        /// </summary>
        private sealed class TreeViewHiddenRootItem : Zendeno.ControlLibrary.TreeListViewItemViewModel
        {
            public bool IsEnabled      
            {
                get => true;
            }
        }
        private IEnumerable<ExtensionAssignmentViewModel> GetExtensionAssignments()
        {
            var treeRoot = new TreeViewHiddenRootItem();

            // One driver node per driver in the owner's model, each given the queues whose
            // DriverIndex matches the driver's Index, ordered by name.
            foreach (var driver in _owner.Model.Drivers)
            {
                var driverViewModel = new DriverExtensionAssignmentViewModel(this, _extension, driver);
                treeRoot.AddChild(driverViewModel);

                foreach (var q in _owner.Model.Queues.Where(q => q.DriverIndex == driver.Index).OrderBy(q => q.Name))
                {
                    var queueViewModel = new QueueExtensionAssignmentViewModel(this, _extension, q, driver);
                    driverViewModel.AddChild(queueViewModel);
                }
            }

            // Only the driver level is returned; queues are reached through each driver's
            // Children.
            return treeRoot.Children.Cast<ExtensionAssignmentViewModel>();
        }

        public override IEnumerable<ExtensionViewModel> GetConflicts()
        {
            // Delegates so this view shows the same conflicts as the main extension list.
            return _owner.GetConflicts();
        }

        private void DiscardChanges()
        {
            // Local recursive helper that reverts a node and then every descendant, depth first.
            void DiscardChangesRecursively(ExtensionAssignmentViewModel parent)
            {
                parent.DiscardChanges();
                foreach (var child in parent.Children)
                {
                    DiscardChangesRecursively((ExtensionAssignmentViewModel)child);
                }
            }

            foreach (var parent in ExtensionAssignments)
            {
                DiscardChangesRecursively(parent);
            }
        }
    }

    /// <summary>
    /// Shared node contract for driver and queue nodes, letting DiscardChanges walk the tree
    /// without knowing a node's level.
    /// </summary>
    public abstract class ExtensionAssignmentViewModel : Zendeno.ControlLibrary.TreeListViewItemViewModel
    {
        public abstract bool IsEnabled { get; set; }

        public abstract string Name { get; }

        public abstract RelayCommand Configure { get; }

        public abstract void DiscardChanges();

        /// <summary>
        /// Returns false with default data when the node still matches its loaded state.
        /// </summary>
        public abstract bool TryGetPendingChanges(out ExtensionAssignmentData data);
    }
}
