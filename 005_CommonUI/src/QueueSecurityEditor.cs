/*
 * Opens the access control editor for one queue on the server the owner view points at, with queue
 * rights and a generic mapping. The editor's events read the queue's current or default security
 * descriptor, and write edits back by connecting a Manager, opening the queue and replacing its
 * access control. When the editor asks for elevation, the active page, queue name and id are
 * packed into a serializable struct, and OpenElevated unpacks it to reopen the same queue on the
 * same page.
 */
using System;
using System.Security.AccessControl;
using Nordeno.Security;
using Zendeno;
using Print3dService;
using Print3dViewModel;

namespace CommonUI
{
    /// <summary>
    /// Overrides the base class's editor factory and elevation hook for the single queue given at
    /// construction.
    /// </summary>
    public sealed class QueueSecurityEditor : ObjectSecurityEditorBase
    {
        /// <summary>
        /// Generic read and write both map to View plus ReadControl, so a generic-write entry gives
        /// no Manage right; execute maps to ReadControl alone, and all maps to the same five bits
        /// as the Full Control entry below.
        /// </summary>
        internal static readonly GenericMapping GenericMapping = 
            new GenericMapping
            {
                GenericRead = (int)QueueRights.View | (int)StandardRight.ReadControl,
                GenericWrite = (int)QueueRights.View | (int)StandardRight.ReadControl,
                GenericExecute = (int)StandardRight.ReadControl,
                GenericAll = unchecked((int)QueueRights.View | (int)QueueRights.Manage | (int)StandardRight.ReadControl |
                                       (int)StandardRight.WriteDac | (int)StandardRight.WriteOwner),
            };
        
        /// <summary>
        /// Carries what OpenElevated needs to rebuild the editor, and is Serializable so it can
        /// travel with the elevation request; its fields must stay in step with
        /// OnElevationRequested and OpenElevated.
        /// </summary>
        [Serializable] private struct ElevatedEditorData
        {
            public int ActivePage { get; set; }

            public string QueueName { get; set; }

            public Guid QueueId { get; set; }
        }

        private readonly string _queueName;
        private readonly Guid _queueId;

        public QueueSecurityEditor(IView ownerView, string queueName, Guid queueId) : base(ownerView)
        {
            _queueName = queueName;
            _queueId = queueId;

            // A page view is tracked on every construction, including the one made by
            // OpenElevated.
            if (OwnerView.Telemetry.IsEnabled)
            {
                OwnerView.Telemetry.Tracker.TrackPageView(nameof(QueueSecurityEditor));
            }
        }

        protected override AccessControlEditor CreateAccessControlEditor()
        {
            // The queue is edited as a container, and its single inherited type names the queue
            // itself and reuses the static GenericMapping, so both mappings stay identical.
            var editor = new AccessControlEditor
                         {
                             ObjectName           = _queueName,
                             IsContainer          = true,
                             AdvancedEdit         = true,
                             EditOwner            = true,

                             AccessRights = new[]
                                            {
                                                new AccessRightDescription
                                                {
                                                    // The three general entries summarize and the five
                                                    // specific ones list single bits. The general View
                                                    // entry includes ReadControl, so a user granted it
                                                    // can also read the permissions, while the specific
                                                    // View entry is the bare queue bit.
                                                    Name = Resources.SecurityEditor.ViewQueuePermission,
                                                    Mask = (uint) QueueRights.View | (uint) StandardRight.ReadControl,
                                                    IsGeneral = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ManageQueuePermission,
                                                    Mask = (uint) QueueRights.Manage,
                                                    IsGeneral = true
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.FullControl,
                                                    Mask = unchecked((uint) QueueRights.View | (uint) QueueRights.Manage |
                                                                     (uint) StandardRight.ReadControl |
                                                                     (uint) StandardRight.WriteDac |
                                                                     (uint) StandardRight.WriteOwner),
                                                    IsGeneral = true
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ViewQueuePermission,
                                                    Mask = (uint) QueueRights.View,
                                                    IsSpecific = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ManageQueuePermission,
                                                    Mask = (uint) QueueRights.Manage,
                                                    IsSpecific = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ReadPermissions,
                                                    Mask = (uint) StandardRight.ReadControl,
                                                    IsSpecific = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ChangePermissions,
                                                    Mask =  (uint)StandardRight.WriteDac,
                                                    IsSpecific = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.TakeOwnership,
                                                    Mask =  (uint)StandardRight.WriteOwner,
                                                    IsSpecific = true,
                                                },
                                            },

                             InheritedTypes = new[]
                                              {
                                                  new SecurableObjectTypeDescription
                                                  {
                                                      Name = Resources.SecurityEditor.ApplyToQueue,
                                                      GenericMapping = GenericMapping,
                                                  },
                                              },
                         };

            // Both handlers open a fresh connection on each call, using the owner view's host and
            // port.
            editor.SecurityDescriptorRequested += OnSecurityDescriptorRequested;
            editor.SecurityDescriptorModified += OnSecurityDescriptorModified;
            return editor;
        }

        private void OnSecurityDescriptorRequested(object sender, SecurityDescriptorRequestedEventArgs e)
        {
            // For a default request the configurator supplies the server's default descriptor for
            // this queue id as SDDL, instead of the stored one.
            if (e.Default)
            {
                var configurator = new Configurator(OwnerView.ServerHost, OwnerView.ServerPort);
                var sddl = configurator.QueryDefaultQueueSecurityDescriptorSddlForm(_queueId);

                e.RequestedParts = new RawSecurityDescriptor(sddl);
            }
            else
            {
                var manager = new Manager(OwnerView.ServerHost, OwnerView.ServerPort);
                try
                {
                    var queue = new Queue(manager, _queueId);

                    var security = queue.GetAccessControl();
                    // The binary form is parsed from offset 0 into the RawSecurityDescriptor the
                    // editor shows.
                    e.RequestedParts = new RawSecurityDescriptor(security.GetSecurityDescriptorBinaryForm(), 0);
                }
                finally
                {
                    // In finally, so a failed read still closes the connection.
                    manager.Disconnect();
                }
            }
        }

        private void OnSecurityDescriptorModified(object sender, SecurityDescriptorModifiedEventArgs e)
        {
            var manager = new Manager(OwnerView.ServerHost, OwnerView.ServerPort);
            try
            {
                var queue = new Queue(manager, _queueId);

                // The current descriptor is read again first, so ModifyObjectSecurity replaces
                // only the parts named in ModifiedInfos, such as the DACL, and the owner, group or
                // SACL stay as stored on the server.
                var security = queue.GetAccessControl();
                AccessControlEditor.ModifyObjectSecurity(security, e.ModifiedInfos, e.ModifiedParts);
                // The whole merged descriptor is written back; an exception here reaches the
                // editor after the finally block disconnects.
                queue.SetAccessControl(security);
            }
            finally
            {
                manager.Disconnect();
            }
        }

        /// <summary>
        /// Counterpart of OnElevationRequested: data must be the ElevatedEditorData raised there,
        /// or the unboxing cast throws, InvalidCastException for another type and
        /// NullReferenceException for null.
        /// </summary>
        public static void OpenElevated(IView ownerView, object data)
        {
            var elevatedData = (ElevatedEditorData) data;
            var dialog = new QueueSecurityEditor(ownerView, elevatedData.QueueName, elevatedData.QueueId);

            // Reopens the editor on the page that was active when elevation was requested.
            dialog.Open(elevatedData.ActivePage);
        }

        protected override void OnElevationRequested(object sender, ElevationRequestedEventArgs e)
        {
            // e.Data must hold the active page as a boxed int, and the queue name and id are added
            // so the elevated editor rebuilds this exact queue; for example, elevation asked on
            // page 1 of queue Q yields ActivePage 1 with Q's name and id.
            var data = new ElevatedEditorData
                       {
                           ActivePage = (int) e.Data,
                           QueueName = _queueName,
                           QueueId = _queueId,
                       };

            // The owner window handle of the original request is passed on unchanged with the new
            // data.
            RaiseElevationRequested(new ElevationRequestedEventArgs(e.OwnerWindowHandle, data));
        }
    }
}
