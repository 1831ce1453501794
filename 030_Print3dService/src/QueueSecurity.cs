/*
 * Computes and keeps the security descriptor of a print queue as a child of a server's descriptor,
 * using the Win32 private object security calls to apply inheritance. CreateDefault derives a new
 * queue's descriptor from the server descriptor, an empty default and the owner's token.
 * PropagateParentChanges recomputes an existing descriptor after the server's changes, optionally
 * resetting its DACL or owner. Both paths free the native descriptor, append the server's
 * object-inheritable rules as inherit-only ACEs, and canonicalize the DACL. The static generic
 * mapping is shared by both paths and by the access checks.
 */
using Nordeno.BuildProcessor;
using Nordeno.Runtime.InteropServices;
using Nordeno.Security;
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Print3dService
{
   /// <summary>
   /// Typed access rule whose rights are QueueRights; each constructor only forwards its arguments
   /// to the base rule.
   /// </summary>
   internal sealed class QueueAccessRule : AccessRule<QueueRights>
   {
      public QueueAccessRule(String identity, QueueRights rights, AccessControlType type)
         : base(identity, rights, type)
      { }

      public QueueAccessRule(IdentityReference identity, QueueRights rights, AccessControlType type)
         : base(identity, rights, type)
      { }

      public QueueAccessRule(
         String identity, QueueRights rights, InheritanceFlags inheritanceFlags,
         PropagationFlags propagationFlags, AccessControlType type)
         : base(identity, rights, inheritanceFlags, propagationFlags, type)
      { }

      public QueueAccessRule(
         IdentityReference identity, QueueRights rights, InheritanceFlags inheritanceFlags,
         PropagationFlags propagationFlags, AccessControlType type)
         : base(identity, rights, inheritanceFlags, propagationFlags, type)
      { }
   }

   /// <summary>
   /// Queue security object, treated as a container, whose descriptor is built from a server's
   /// descriptor through Win32 inheritance rules.
   /// </summary>
   internal sealed class QueueSecurity : ObjectSecurityBase
   {
      /// <summary>
      /// Maps generic access bits to queue rights; passed by ref to every native call and used by
      /// both access checks so they translate masks the same way.
      /// </summary>
      private static GenericMapping _genericMapping = new GenericMapping()
      {
         GenericRead = 0x20001,
         GenericWrite = 0x20002,
         GenericExecute = 0x2000C,
         GenericAll = 0xE000F
      };

      /// <summary>
      /// Marks descriptors as container descriptors so ACEs keep their inheritance flags when
      /// computed from a parent.
      /// </summary>
      private const Boolean _isContainer = true;
      /// <summary>
      /// Empty descriptor that serves as the creator descriptor for new queues and for DACL resets;
      /// it relies on _genericMapping being initialized first, since static fields initialize in
      /// order.
      /// </summary>
      private static readonly QueueSecurity _defaultSecurity = CreateDefault();

      private QueueSecurity()
         : base(_isContainer)
      { }

      public QueueSecurity(SecurityDescriptor securityDescriptor)
         : base(_isContainer, securityDescriptor)
      { }

      private static QueueSecurity CreateDefault()
      {
         return new QueueSecurity();
      }

      /// <summary>
      /// The owner's token supplies the owner and primary group, since DefaultDescriptorForObject
      /// asks the API to fall back on token defaults.
      /// </summary>
      public static QueueSecurity CreateDefault(ServerSecurity serverSecurity, WindowsIdentity ownerIdentity)
      {
         Zendeno.NativeMethods.AutoInheritFlags flags = Zendeno.NativeMethods.AutoInheritFlags.DaclAutoInherit |
            Zendeno.NativeMethods.AutoInheritFlags.SaclAutoInherit | Zendeno.NativeMethods.AutoInheritFlags.DefaultDescriptorForObject;
         if (!Zendeno.NativeMethods.CreatePrivateObjectSecurityEx(serverSecurity.GetSecurityDescriptorBinaryForm(),
            _defaultSecurity.GetSecurityDescriptorBinaryForm(), out IntPtr newDescriptor, null, _isContainer, flags,
            ownerIdentity.Token, ref _genericMapping))
            MarshalEx.ThrowExceptionForLastWin32Error();

         RawSecurityDescriptor descriptor;
         try { descriptor = AccessControlHelper.GetSecurityDescriptor(newDescriptor); }
         finally
         {
            // Destroy the private object security descriptor representation before propagating any
            // exception the above (GetSecurityDescriptor()) may have thrown.
            if (!Zendeno.NativeMethods.DestroyPrivateObjectSecurity(ref newDescriptor))
            {
               String message = MarshalEx.GetLastWin32ErrorMessage();
               Environment.FailFast("DestroyPrivateObjectSecurity() failed: " + message);
            }
         }
         // Runs after the native descriptor is freed, on the managed copy only.
         CopyJobSpecificAccessRules(serverSecurity, ref descriptor);
         // The SDDL includes every section, so owner, group, DACL and SACL all carry over.
         return new QueueSecurity(new SecurityDescriptor() { SddlForm = descriptor.GetSddlForm(AccessControlSections.All), Revision = 1 });
      }

      public void PropagateParentChanges(ServerSecurity serverSecurity, UpdateObjectSecurityOptions options)
      {
         Zendeno.NativeMethods.AutoInheritFlags flags = Zendeno.NativeMethods.AutoInheritFlags.DaclAutoInherit |
            Zendeno.NativeMethods.AutoInheritFlags.SaclAutoInherit | Zendeno.NativeMethods.AutoInheritFlags.AvoidPrivilegeCheck |
            Zendeno.NativeMethods.AutoInheritFlags.AvoidOwnerCheck;
         Byte[] descriptor;
         // If both reset options are set, the DACL branch wins; its empty default also carries no
         // owner, so the owner is reset too.
         if (options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeDacl))
         {
            descriptor = _defaultSecurity.GetSecurityDescriptorBinaryForm();
            flags |= Zendeno.NativeMethods.AutoInheritFlags.DefaultDescriptorForObject;
         }
         else if (options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeOwner))
            descriptor = new RawSecurityDescriptor(GetSecurityDescriptorSddlForm(AccessControlSections.Access | AccessControlSections.Audit)).GetBinaryForm();
         else
            descriptor = GetSecurityDescriptorBinaryForm();

         if (options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeDacl) || options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeOwner))
         {
            flags |= Zendeno.NativeMethods.AutoInheritFlags.DefaultGroupFromParent;
            flags |= Zendeno.NativeMethods.AutoInheritFlags.DefaultOwnerFromParent;
         }

         // No token is passed, which is why the privilege and owner checks are turned off above.
         if (!Zendeno.NativeMethods.CreatePrivateObjectSecurityEx(serverSecurity.GetSecurityDescriptorBinaryForm(), descriptor, out IntPtr newDescriptor, null,
            _isContainer, flags, IntPtr.Zero, ref _genericMapping))
            MarshalEx.ThrowExceptionForLastWin32Error();

         RawSecurityDescriptor securityDescriptor;
         try { securityDescriptor = AccessControlHelper.GetSecurityDescriptor(newDescriptor); }
         finally
         {
            // Destroy the private object security descriptor representation before propagating any
            // exception the above (GetSecurityDescriptor()) may have thrown.
            if (!Zendeno.NativeMethods.DestroyPrivateObjectSecurity(ref newDescriptor))
            {
               String message = MarshalEx.GetLastWin32ErrorMessage();
               Environment.FailFast("DestroyPrivateObjectSecurity() failed: " + message);
            }
         }

         CopyJobSpecificAccessRules(serverSecurity, ref securityDescriptor);
         SetSecurityDescriptorBinaryForm(securityDescriptor.GetBinaryForm(), AccessControlSections.All);
      }

      /// <summary>
      /// Only explicit rules are read, so ACEs the server itself inherited are not copied again.
      /// </summary>
      private static void CopyJobSpecificAccessRules(ServerSecurity serverSecurity, ref RawSecurityDescriptor securityDescriptor)
      {
         var accessRules = serverSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier));
         foreach (ServerAccessRule serverAccessRule in accessRules)
         {
            // A rule is copied only if it reaches objects below the queue: for example,
            // ObjectInherit with ContainerInherit is copied, while ObjectInherit with
            // NoPropagateInherit is skipped because its inheritance stops at the queue.
            if (serverAccessRule.InheritanceFlags.HasFlag(InheritanceFlags.ObjectInherit) &&
               !serverAccessRule.PropagationFlags.HasFlag(PropagationFlags.NoPropagateInherit))
            {
               // Appended ACEs are marked InheritOnly, so they do not grant access on the queue
               // itself and pass only to child objects.
               securityDescriptor.DiscretionaryAcl.InsertAce(securityDescriptor.DiscretionaryAcl.Count,
                  new CommonAce(AceFlags.ObjectInherit | AceFlags.InheritOnly, serverAccessRule.AccessControlType.GetAceQualifier(),
                  (Int32)serverAccessRule.Rights, (SecurityIdentifier)serverAccessRule.IdentityReference.Translate(typeof(SecurityIdentifier)), false, null));
            }
         }
         // Needed because appending can leave deny ACEs after allow ACEs, which breaks the
         // canonical order.
         AccessControlHelper.CanonicalizeDacl(ref securityDescriptor);
      }

      /// <summary>
      /// Checks the desired rights against this descriptor, using the shared generic mapping to
      /// resolve generic bits.
      /// </summary>
      public Boolean AccessCheck(WindowsIdentity identity, QueueRights desiredAccess, AccessCheckOptions options)
      {
         return AccessControlHelper.AccessCheck(identity, (Int32)desiredAccess, this, _genericMapping, options);
      }

      /// <summary>
      /// Returns the largest set of rights the identity is granted, cast back to QueueRights.
      /// </summary>
      public QueueRights GetMaximumAllowedRights(WindowsIdentity identity)
      {
         return (QueueRights)AccessControlHelper.GetMaximumAllowedRights(identity, this, _genericMapping);
      }

      public override Type AccessRightType { get { return typeof(QueueRights); } }
      public override Type AccessRuleType { get { return typeof(QueueAccessRule); } }

      /// <summary>
      /// Builds a QueueAccessRule from a raw mask, casting it to QueueRights.
      /// </summary>
      public override AccessRule AccessRuleFactory(IdentityReference identityReference, Int32 accessMask, Boolean isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
      {
         return new QueueAccessRule(identityReference, (QueueRights)accessMask, inheritanceFlags, propagationFlags, type);
      }
   }
}
