/*
 * Opens the access control editor for the server itself, named by the owner view's host, with
 * server rights and a generic mapping. The editor's events read the server's current or default
 * security descriptor and write edits back through a Manager connected to the owner view's host
 * and port. For elevation only the active page travels, since the server is identified by the
 * owner view that OpenElevated receives.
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
    /// Edits the server's own descriptor; no object identity is stored because the owner view
    /// already names the server.
    /// </summary>
    public sealed class ServerSecurityEditor : ObjectSecurityEditorBase
    {
        /// <summary>
        /// Generic read and write both map to View plus ReadControl, so neither grants Manage;
        /// execute maps to ReadControl alone, and all maps to the five bits of the Full Control
        /// entry below.
        /// </summary>
        internal static readonly GenericMapping GenericMapping = 
            new GenericMapping
            {
                GenericRead = (int)ServerRights.View | (int)StandardRight.ReadControl,
                GenericWrite = (int)ServerRights.View | (int)StandardRight.ReadControl,
                GenericExecute = (int)StandardRight.ReadControl,
                GenericAll = unchecked((int)ServerRights.View | (int)ServerRights.Manage | (int)StandardRight.ReadControl |
                                       (int)StandardRight.WriteDac | (int)StandardRight.WriteOwner),
            };
        
        /// <summary>
        /// Serializable payload of the elevation request; it holds only the page, because the
        /// server needs no further identification.
        /// </summary>
        [Serializable] private struct ElevatedEditorData
        {
            public int ActivePage { get; set; }

        }

        public ServerSecurityEditor(IView ownerView) : base(ownerView)
        {
            // Tracked on every construction, the elevated one from OpenElevated included.
            if (OwnerView.Telemetry.IsEnabled)
            {
                OwnerView.Telemetry.Tracker.TrackPageView(nameof(ServerSecurityEditor));
            }
        }

        protected override AccessControlEditor CreateAccessControlEditor()
        {
            // IsContainer is false, so the server's permissions are edited as a single object,
            // with one inherited type naming the server and reusing the static GenericMapping.
            var editor = new AccessControlEditor
                         {
                             ObjectName           = OwnerView.ServerHost,
                             IsContainer          = false,
                             AdvancedEdit         = true,
                             EditOwner            = true,

                             AccessRights = new[]
                                            {
                                                new AccessRightDescription
                                                {
                                                    // General entries form the summary and specific
                                                    // entries list single bits; the general View entry
                                                    // adds ReadControl so its holders can read the
                                                    // permissions, unlike the specific View entry.
                                                    Name = Resources.SecurityEditor.ViewServerPermission,
                                                    Mask = (uint) ServerRights.View | (uint) StandardRight.ReadControl,
                                                    IsGeneral = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ManageServerPermission,
                                                    Mask = (uint) ServerRights.Manage,
                                                    IsGeneral = true
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.FullControl,
                                                    Mask = unchecked((uint) ServerRights.View | (uint) ServerRights.Manage |
                                                                     (uint) StandardRight.ReadControl |
                                                                     (uint) StandardRight.WriteDac |
                                                                     (uint) StandardRight.WriteOwner),
                                                    IsGeneral = true
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ViewServerPermission,
                                                    Mask = (uint) ServerRights.View,
                                                    IsSpecific = true,
                                                },
                                                new AccessRightDescription
                                                {
                                                    Name = Resources.SecurityEditor.ManageServerPermission,
                                                    Mask = (uint) ServerRights.Manage,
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
                                                      Name = Resources.SecurityEditor.ApplyToServer,
                                                      GenericMapping = GenericMapping,
                                                  },
                                              },
                         };

            // Each handler opens its own connection on each call, from the owner view's host and
            // port.
            editor.SecurityDescriptorRequested += OnSecurityDescriptorRequested;
            editor.SecurityDescriptorModified += OnSecurityDescriptorModified;
            return editor;
        }

        private void OnSecurityDescriptorRequested(object sender, SecurityDescriptorRequestedEventArgs e)
        {
            // For a default request the configurator supplies the server's default descriptor as
            // SDDL, parsed straight into a RawSecurityDescriptor.
            if (e.Default)
            {
                var configurator = new Configurator(OwnerView.ServerHost, OwnerView.ServerPort);
                var sddl = configurator.QueryDefaultServerSecurityDescriptorSddlForm();

                e.RequestedParts = new RawSecurityDescriptor(sddl);
            }
            else
            {
                var manager = new Manager(OwnerView.ServerHost, OwnerView.ServerPort);
                try
                {
                                        // The server's descriptor comes from the Manager itself,
                                        // as there is no queue to open, and its binary form is
                                        // parsed from offset 0.
                                        var security = manager.GetAccessControl();
                    e.RequestedParts = new RawSecurityDescriptor(security.GetSecurityDescriptorBinaryForm(), 0);
                }
                finally
                {
                    // In finally, so the connection closes even when reading the descriptor
                    // throws.
                    manager.Disconnect();
                }
            }
        }

        private void OnSecurityDescriptorModified(object sender, SecurityDescriptorModifiedEventArgs e)
        {
            var manager = new Manager(OwnerView.ServerHost, OwnerView.ServerPort);
            try
            {
                                // Reading the current descriptor first lets ModifyObjectSecurity
                                // change only the parts flagged in ModifiedInfos, keeping the
                                // others as the server stores them.
                                var security = manager.GetAccessControl();
                AccessControlEditor.ModifyObjectSecurity(security, e.ModifiedInfos, e.ModifiedParts);
                // The whole merged descriptor is written back; failures propagate after the
                // finally block disconnects.
                manager.SetAccessControl(security);
            }
            finally
            {
                manager.Disconnect();
            }
        }

        /// <summary>
        /// Data must be the boxed ElevatedEditorData from OnElevationRequested; anything else makes
        /// the unboxing cast throw, InvalidCastException for another type and
        /// NullReferenceException for null.
        /// </summary>
        public static void OpenElevated(IView ownerView, object data)
        {
            var elevatedData = (ElevatedEditorData) data;
            var dialog = new ServerSecurityEditor(ownerView);

            // Reopens on the page that was active when elevation was asked for.
            dialog.Open(elevatedData.ActivePage);
        }

        protected override void OnElevationRequested(object sender, ElevationRequestedEventArgs e)
        {
            // e.Data must be a boxed int page index; for example, page 2 yields ActivePage 2,
            // which OpenElevated later passes to Open.
            var data = new ElevatedEditorData
                       {
                           ActivePage = (int) e.Data,
                       };

            // The owner window handle of the original request is passed on unchanged with the new
            // data.
            RaiseElevationRequested(new ElevationRequestedEventArgs(e.OwnerWindowHandle, data));
        }
    }
}
