/*
 * Shows an access-control editor for a single print job and connects it to that job's security on
 * the server. The constructor records the queue ID, job name and job ID. When the base class opens
 * the dialog, CreateAccessControlEditor describes the job's rights and attaches two descriptor
 * handlers. When the dialog asks for a descriptor, the first handler loads either the server's
 * default descriptor in SDDL form or the job's current one. When the user saves, the second
 * handler reloads the job's security, merges the changes in and writes it back. An elevation
 * request is packed into a serializable struct so that OpenElevated can rebuild an identical
 * editor on the same page.
 */
using System;
using System.Security.AccessControl;
using Nordeno.Security;
using Zendeno;
using Print3dService;
using Print3dViewModel;
using JobRight = Zendeno.JobRights;

namespace CommonUI
{
    /// <summary>
    /// Each handler opens its own server connection and disconnects in a finally block, so the
    /// editor holds no connection between events.
    /// </summary>
    public sealed class JobSecurityEditor : ObjectSecurityEditorBase
    {
        /// <summary>
        /// Maps the generic rights onto job and standard rights for the inherited-type entry below.
        /// GenericAll combines View, Manage, ReadControl, WriteDac and WriteOwner, which are the
        /// same bits as the Full Control entry. The unchecked block lets the combined constant be
        /// formed even if it falls outside the int range.
        /// </summary>
        internal static readonly GenericMapping GenericMapping = 
            new GenericMapping
            {
                GenericRead = (int)JobRight.View | (int)StandardRight.ReadControl,
                GenericWrite = (int)JobRight.View | (int)StandardRight.ReadControl,
                GenericExecute = (int)StandardRight.ReadControl,
                GenericAll = unchecked((int)JobRight.View | (int)JobRight.Manage | (int)StandardRight.ReadControl |
                                       (int)StandardRight.WriteDac | (int)StandardRight.WriteOwner),
            };
        
        /// <summary>
        /// OnElevationRequested fills this payload and OpenElevated casts it back, so its fields
        /// must match the constructor's arguments plus the page index that was open.
        /// </summary>
        [Serializable] private struct ElevatedEditorData
        {
            /// <summary>
            /// The page index taken from the incoming event's Data; it is passed to Open(int) so
            /// the rebuilt editor shows the same page.
            /// </summary>
            public int ActivePage { get; set; }

            public Guid QueueId { get; set; }

            /// <summary>
            /// Becomes the editor's ObjectName when the dialog is rebuilt.
            /// </summary>
            public string JobName { get; set; }
            
            public Guid JobId { get; set; }
        }

        /// <summary>
        /// Set once and read by every handler. A Job is built from its Queue plus the job ID, so
        /// the queue ID and job ID together locate the job.
        /// </summary>
        private readonly Guid _queueId;
        private readonly string _jobName;
        private readonly Guid _jobId;

        /// <summary>
        /// Records a page view whenever telemetry is enabled, so a direct open and a reopen through
        /// OpenElevated are each counted.
        /// </summary>
        public JobSecurityEditor(IView ownerView, Guid queueId, string jobName, Guid jobId) : base(ownerView)
        {
            _queueId = queueId;
            _jobName = jobName;
            _jobId = jobId;

            if (OwnerView.Telemetry.IsEnabled)
            {
                OwnerView.Telemetry.Tracker.TrackPageView(nameof(JobSecurityEditor));
            }
        }

        /// <summary>
        /// The base class calls this on every Open, so each opening gets a fresh editor with its
        /// own event subscriptions. The first three rights have IsGeneral set and the last five
        /// have IsSpecific set.
        /// </summary>
        protected override AccessControlEditor CreateAccessControlEditor()
        {
            var editor = new AccessControlEditor
                         {
                             ObjectName           = _jobName,
                             IsContainer          = false,
                             AdvancedEdit         = true,
                             EditOwner            = true,

                             AccessRights = new[]
                                            {
                                                new AccessRightDescription
                                                {
                                                    // View appears in both lists. This general entry
                                                    // adds ReadControl, so granting View also lets the
                                                    // user read the permissions; the specific View entry
                                                    // below is the bare job right.
                                                    Name = Resources.SecurityEditor.ViewJobPermission,
                                                    Mask = (uint) JobRight.View | (uint) StandardRight.ReadControl,
                                                    IsGeneral = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ManageJobPermission,
                                                    Mask = (uint) JobRight.Manage,
                                                    IsGeneral = true
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.FullControl,
                                                    Mask = unchecked((uint) JobRight.View | (uint) JobRight.Manage |
                                                                     (uint) StandardRight.ReadControl |
                                                                     (uint) StandardRight.WriteDac |
                                                                     (uint) StandardRight.WriteOwner),
                                                    IsGeneral = true
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ViewJobPermission,
                                                    Mask = (uint) JobRight.View,
                                                    IsSpecific = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ManageJobPermission,
                                                    Mask = (uint) JobRight.Manage,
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
                                                      // The only inherited type applies to the job itself
                                                      // and reuses the GenericMapping field, so GenericAll
                                                      // expands to the same bits as Full Control.
                                                      Name = Resources.SecurityEditor.ApplyToJob,
                                                      GenericMapping = GenericMapping,
                                                  },
                                              },
                         };

            // The handlers are attached only after the editor is fully configured: the requested
            // handler supplies the descriptor to display, and the modified handler writes the
            // user's changes back.
            editor.SecurityDescriptorRequested += OnSecurityDescriptorRequested;
            editor.SecurityDescriptorModified += OnSecurityDescriptorModified;
            return editor;
        }

        /// <summary>
        /// When e.Default is set, a Configurator fetches the server's default descriptor for this
        /// queue and job as an SDDL string. Otherwise the job's current access control is read and
        /// converted from its binary form. Either way the result goes into e.RequestedParts.
        /// </summary>
        private void OnSecurityDescriptorRequested(object sender, SecurityDescriptorRequestedEventArgs e)
        {
            if (e.Default)
            {
                var configurator = new Configurator(OwnerView.ServerHost, OwnerView.ServerPort);
                var sddl = configurator.QueryDefaultJobSecurityDescriptorSddlForm(_queueId, _jobId);

                e.RequestedParts = new RawSecurityDescriptor(sddl);
            }
            else
            {
                // A new connection is made for this request and released in finally, so a failed
                // job lookup still disconnects.
                var manager = new Manager(OwnerView.ServerHost, OwnerView.ServerPort);
                try
                {
                    var job = new Job(new Queue(manager, _queueId), _jobId);

                    var security = job.GetAccessControl();
                    // The binary descriptor is read starting at offset 0 of the returned array.
                    e.RequestedParts = new RawSecurityDescriptor(security.GetSecurityDescriptorBinaryForm(), 0);
                }
                finally
                {
                    manager.Disconnect();
                }
            }
        }

        /// <summary>
        /// Reads the job's security fresh from the server, applies only e.ModifiedParts as
        /// described by e.ModifiedInfos, and then writes the merged result back. Read, modify and
        /// set must run in that order on the same job object.
        /// </summary>
        private void OnSecurityDescriptorModified(object sender, SecurityDescriptorModifiedEventArgs e)
        {
            var manager = new Manager(OwnerView.ServerHost, OwnerView.ServerPort);
            try
            {
                var job = new Job(new Queue(manager, _queueId), _jobId);

                var security = job.GetAccessControl();
                AccessControlEditor.ModifyObjectSecurity(security, e.ModifiedInfos, e.ModifiedParts);
                job.SetAccessControl(security);
            }
            finally
            {
                manager.Disconnect();
            }
        }

        /// <summary>
        /// Entry point on the elevated side. The data must be an ElevatedEditorData as built by
        /// OnElevationRequested: any other type throws InvalidCastException, and null throws
        /// NullReferenceException when unboxed to the struct.
        /// </summary>
        public static void OpenElevated(IView ownerView, object data)
        {
            var elevatedData = (ElevatedEditorData) data;
            var dialog = new JobSecurityEditor(ownerView, elevatedData.QueueId, elevatedData.JobName, elevatedData.JobId);

            // Open(int) is protected, but it can be called here because OpenElevated belongs to
            // the same class.
            dialog.Open(elevatedData.ActivePage);
        }

        /// <summary>
        /// The dialog raises this with e.Data holding a boxed int page index. That index is copied
        /// together with the job's identity into the payload, and the request is raised again
        /// through the base class with the same owner window handle.
        /// </summary>
        protected override void OnElevationRequested(object sender, ElevationRequestedEventArgs e)
        {
            var data = new ElevatedEditorData
                       {
                           ActivePage = (int) e.Data,
                           QueueId = _queueId,
                           JobName = _jobName,
                           JobId = _jobId,
                       };

            RaiseElevationRequested(new ElevationRequestedEventArgs(e.OwnerWindowHandle, data));
        }
    }
}
