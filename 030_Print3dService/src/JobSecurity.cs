/*
 * Wraps a job's security descriptor and derives it from the owning queue's descriptor through the
 * native private-object-security calls. CreateDefault builds a new job's descriptor by inheriting
 * from the queue with the owner's token. PropagateParentChanges recomputes an existing descriptor
 * after the queue's descriptor changes. Both share one generic mapping and an empty default
 * descriptor, and both free each native result after reading it. AccessCheck and
 * GetMaximumAllowedRights evaluate rights against the current descriptor, and AccessRuleFactory
 * builds JobAccessRule instances carrying JobRights.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using Nordeno.Runtime.InteropServices;
using Nordeno.Security;
using Zendeno;
using NativeMethods = Zendeno.NativeMethods;

#pragma warning disable SA1201
#pragma warning disable SA1402

namespace Print3dService
{
  /// <summary>
  /// Access rule for a job.
  /// </summary>
  internal sealed class JobAccessRule : AccessRule<JobRights>
  {
    /// <summary>
    /// Both constructors pass the identity, rights and allow or deny type straight to the generic
    /// base rule; this one takes an account name, the next an IdentityReference.
    /// </summary>
    public JobAccessRule(string identity, JobRights rights, AccessControlType type)
      : base(identity, rights, type)
    {
    }

    public JobAccessRule(IdentityReference identity, JobRights rights, AccessControlType type)
      : base(identity, rights, type)
    {
    }
  }

  /// <summary>
  /// Information about job security and inheritance.
  /// </summary>
  internal sealed class JobSecurity : ObjectSecurityBase
  {
    /// <summary>
    /// Passed to every base constructor, so jobs are leaf objects; AccessRuleFactory matches this
    /// by rejecting any inheritance or propagation flags.
    /// </summary>
    private const bool _isContainer = false;

    /// <summary>
    /// Not readonly because the native calls take it by ref, which C# allows only for writable
    /// fields. The same mapping goes to the access-check helpers, so generic rights resolve the
    /// same way when a descriptor is built and when it is checked.
    /// </summary>
    private static GenericMapping _genericMapping = new GenericMapping
    {
      GenericRead = 0x20001,
      GenericWrite = 0x20002,
      GenericExecute = 0x20000,
      GenericAll = 0xE0003,
    };

    /// <summary>
    /// Built through the parameterless private constructor, so it holds no explicit entries; it
    /// serves as the creator descriptor when a new or reset job should take everything from the
    /// queue.
    /// </summary>
    private static readonly JobSecurity _defaultSecurity = CreateDefault();

    /// <summary>
    /// Initializes a new instance of the <see cref="JobSecurity"/> class
    /// from existing sddl form
    /// </summary>
    public JobSecurity(SecurityDescriptor securityDescriptor)
      : base(_isContainer, securityDescriptor)
    {
    }

    /// <summary>
    /// This constructor is private so nobody can construct an instance with a default security
    /// </summary>
    private JobSecurity()
      : base(_isContainer)
    {
    }

    /// <summary>
    /// Used only to initialize the static default; the public overload of the same name does the
    /// inheritance work.
    /// </summary>
    private static JobSecurity CreateDefault()
    {
      return new JobSecurity();
    }

    /// <summary>
    /// The queue's descriptor is the parent and the empty default is the creator, so the job's DACL
    /// and SACL come from the queue's inheritable entries, and ownerIdentity's token supplies
    /// defaults the creator descriptor lacks.
    /// </summary>
    public static JobSecurity CreateDefault(QueueSecurity queueSecurity, WindowsIdentity ownerIdentity)
    {
      const NativeMethods.AutoInheritFlags autoInheritFlags =
        NativeMethods.AutoInheritFlags.DaclAutoInherit |
        NativeMethods.AutoInheritFlags.SaclAutoInherit |
        NativeMethods.AutoInheritFlags.DefaultDescriptorForObject;

      // The native call allocates the result; the finally below releases descriptorPointer with
      // DestroyPrivateObjectSecurity even if reading it throws.
      var result = NativeMethods.CreatePrivateObjectSecurityEx(queueSecurity.GetSecurityDescriptorBinaryForm(), _defaultSecurity.GetSecurityDescriptorBinaryForm(), out var descriptorPointer, null, false, autoInheritFlags, ownerIdentity.Token, ref _genericMapping);
      if (!result)
      {
        MarshalEx.ThrowExceptionForLastWin32Error();
      }

      GenericSecurityDescriptor descriptor;
      try
      {
        descriptor = AccessControlHelper.GetSecurityDescriptor(descriptorPointer);
      }
      finally
      {
        result = NativeMethods.DestroyPrivateObjectSecurity(ref descriptorPointer);
        if (!result)
        {
          var message = MarshalEx.GetLastWin32ErrorMessage();
          // A failed free terminates the process at once through FailFast rather than throwing.
          System.Environment.FailFast("DestroyPrivateObjectSecurity() failed: " + message);
        }
      }

      // Stored as SDDL with all sections, so owner, group, DACL and SACL all carry over into the
      // returned instance.
      var value = new SecurityDescriptor
      {
        SddlForm = descriptor.GetSddlForm(AccessControlSections.All),
        Revision = 1,
      };
      return new JobSecurity(value);
    }

    /// <summary>
    /// Recomputes this descriptor against the queue's current one and writes the result back over
    /// all sections. No token is passed, and privilege and owner checks are skipped.
    /// </summary>
    public void PropagateParentChanges(QueueSecurity queueSecurity, UpdateObjectSecurityOptions options)
    {
      NativeMethods.AutoInheritFlags autoInheritFlags =
        NativeMethods.AutoInheritFlags.DaclAutoInherit |
        NativeMethods.AutoInheritFlags.SaclAutoInherit |
        NativeMethods.AutoInheritFlags.AvoidPrivilegeCheck |
        NativeMethods.AutoInheritFlags.AvoidOwnerCheck;

      byte[] newSecurityDescriptor;
      // If both reset flags are set, ResetSubTreeDacl wins: the empty default becomes the creator
      // descriptor, so explicit entries are dropped and only inherited ones remain.
      if (options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeDacl))
      {
        newSecurityDescriptor = _defaultSecurity.GetSecurityDescriptorBinaryForm();
        autoInheritFlags |= NativeMethods.AutoInheritFlags.DefaultDescriptorForObject;
      }
      else if (options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeOwner))
      {
        // Serializing only the audit and access sections leaves out owner and group; with the
        // parent-default flags below, both come from the queue while the existing entries are
        // kept.
        newSecurityDescriptor = new RawSecurityDescriptor(GetSecurityDescriptorSddlForm(AccessControlSections.Audit | AccessControlSections.Access)).GetBinaryForm();
      }
      else
      {
        // Without reset options the whole current descriptor is the creator, and inheritable queue
        // entries are merged into it again.
        newSecurityDescriptor = GetSecurityDescriptorBinaryForm();
      }

      // Both reset paths lack owner and group, and the token is Zero, so these flags take owner
      // and group from the queue.
      if (options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeDacl) || options.HasFlag(UpdateObjectSecurityOptions.ResetSubTreeOwner))
      {
        autoInheritFlags |=
          NativeMethods.AutoInheritFlags.DefaultGroupFromParent |
          NativeMethods.AutoInheritFlags.DefaultOwnerFromParent;
      }

      var result = NativeMethods.CreatePrivateObjectSecurityEx(queueSecurity.GetSecurityDescriptorBinaryForm(), newSecurityDescriptor, out var descriptorPointer, null, false, autoInheritFlags, System.IntPtr.Zero, ref _genericMapping);
      if (!result)
      {
        MarshalEx.ThrowExceptionForLastWin32Error();
      }

      byte[] newBinaryForm;
      try
      {
        newBinaryForm = AccessControlHelper.GetSecurityDescriptorBytes(descriptorPointer);
      }
      finally
      {
        result = NativeMethods.DestroyPrivateObjectSecurity(ref descriptorPointer);
        if (!result)
        {
          var message = MarshalEx.GetLastWin32ErrorMessage();
          System.Environment.FailFast("DestroyPrivateObjectSecurity() failed: " + message);
        }
      }

      SetSecurityDescriptorBinaryForm(newBinaryForm, AccessControlSections.All);
    }

    /// <summary>
    /// Checks whether specified access mask can be granted for the specified identity according to the security descriptor.
    /// </summary>
    /// <param name="identity">The object containing the claims.</param>
    /// <param name="desiredAccess">The desired mask of rights.</param>
    /// <param name="options">Either to check that all the required rights can be granted (AND), or one of the required rights can be granted (OR).</param>
    public bool AccessCheck(WindowsIdentity identity, JobRights desiredAccess, AccessCheckOptions options)
    {
      return AccessControlHelper.AccessCheck(identity, (int)desiredAccess, this, _genericMapping, options);
    }

    public JobRights GetMaximumAllowedRights(WindowsIdentity identity)
    {
      return (JobRights)AccessControlHelper.GetMaximumAllowedRights(identity, this, _genericMapping);
    }

    public override System.Type AccessRightType => typeof(JobRights);

    public override System.Type AccessRuleType => typeof(JobAccessRule);

    /// <summary>
    /// The non-container setting means any inheritance or propagation flag throws
    /// ArgumentException; isInherited is ignored and the mask is cast to JobRights without
    /// validation.
    /// </summary>
    public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
    {
      if (inheritanceFlags != InheritanceFlags.None)
      {
        throw new System.ArgumentException();
      }

      if (propagationFlags != PropagationFlags.None)
      {
        throw new System.ArgumentException();
      }

      return new JobAccessRule(identityReference, (JobRights)accessMask, type);
    }
  }

  #pragma warning restore SA1201
  #pragma warning restore SA1402
}
