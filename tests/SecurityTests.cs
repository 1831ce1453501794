/*
 * Checks the Windows security helpers with the job rights mapping. One test builds a job's
 * descriptor by inheritance from a parent holding a CREATOR OWNER entry. The other checks that a
 * deny entry placed before the allow entries holds against rights mapped through _jobMapping.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Nordeno.Security;
using Xunit;

namespace Print3d.Tests
{
    public class SecurityTests
    {
        // The job mapping of 030's JobSecurity: View 0x1, Manage 0x2, GenericAll 0xE0003.
        private static GenericMapping _jobMapping = new GenericMapping { GenericRead = 0x20001, GenericWrite = 0x20002, GenericExecute = 0x20000, GenericAll = 0xE0003 };

        [Fact]
        public void InheritedCreatorOwnerEntryGrantsTheOwnerAndNobodyElse()
        {
            // Parent owned by Builtin Administrators, with one allow entry granting generic all to
            // CREATOR OWNER that only children inherit.
            byte[] parent = new RawSecurityDescriptor("O:BAG:BAD:(A;OICIIO;GA;;;CO)").GetBinaryForm();
            // No creator descriptor and a non-container object; the native call allocates the new
            // descriptor and returns it in pointer.
            Assert.True(Zendeno.NativeMethods.CreatePrivateObjectSecurityEx(parent, null, out IntPtr pointer, null, false,
                Zendeno.NativeMethods.AutoInheritFlags.DaclAutoInherit | Zendeno.NativeMethods.AutoInheritFlags.DefaultDescriptorForObject, IntPtr.Zero, ref _jobMapping));
            // The descriptor is copied into managed form before DestroyPrivateObjectSecurity frees
            // the native memory, so this order must stay.
            RawSecurityDescriptor job = AccessControlHelper.GetSecurityDescriptor(pointer);
            Zendeno.NativeMethods.DestroyPrivateObjectSecurity(ref pointer);

            // The inherited creator-owner entry must end up granting the current user, as owner,
            // the full job rights 0xE0003, while the anonymous identity gets 0.
            Assert.Equal(AccessControlHelper.GetUserSid(WindowsIdentity.GetCurrent()), job.Owner);
            Assert.Equal(0xE0003, AccessControlHelper.GetMaximumAllowedRights(WindowsIdentity.GetCurrent(), job, _jobMapping));
            Assert.Equal(0, AccessControlHelper.GetMaximumAllowedRights(WindowsIdentity.GetAnonymous(), job, _jobMapping));
        }

        [Fact]
        public void DenyEntryBeforeAllowTakesAwayTheRightItNames()
        {
            var security = new FileSecurity();
            // The deny of 0x2 to Everyone comes first, then allows of 0xE0003 to SYSTEM and
            // Administrators.
            security.SetSecurityDescriptorSddlForm("O:BAG:BAD:(D;;0x2;;;WD)(A;;0xE0003;;;SY)(A;;0xE0003;;;BA)");
            WindowsIdentity service = WindowsIdentity.GetCurrent();

            // GENERIC_READ 0x80000000 maps to 0x20001, which leaves out the denied 0x2, so the
            // allow entries can grant it.
            Assert.True(AccessControlHelper.AccessCheck(service, unchecked((int)0x80000000), security, _jobMapping, AccessCheckOptions.None));
            // Asking for 0x2 directly meets the deny entry first and is refused.
            Assert.False(AccessControlHelper.AccessCheck(service, 0x2, security, _jobMapping, AccessCheckOptions.None));
            // GENERIC_ALL 0x10000000 maps to 0xE0003, which contains 0x2; with ThrowOnFailure the
            // refusal becomes an UnauthorizedAccessException instead of false.
            Assert.Throws<UnauthorizedAccessException>(() => AccessControlHelper.AccessCheck(service, 0x10000000, security, _jobMapping, AccessCheckOptions.ThrowOnFailure));
        }
    }
}
