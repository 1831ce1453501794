/*
 * Prints the control flags, group, owner and access entries of a security descriptor for a job, a
 * queue or the print server, colouring each entry's kind. The three Show*SD entry points parse a
 * descriptor passed as an SDDL string argument. Run instead reads the live descriptor from the
 * object the command line selected: the job first, then the queue, otherwise the local manager.
 * Both paths pass DisplaySecurityDescriptor the rights enum that matches the object, and it uses
 * that enum to turn each entry's access mask into named rights.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Nordeno.Reflection;
using Zendeno;

namespace Print3dUtil.Commands
{
    internal static class GetAccess
    {
        public static void ShowJobSD(CommandContext context)
        {
            // The single argument is parsed as SDDL text; the rights enum only affects how access
            // masks are named.
            DisplaySecurityDescriptor(new RawSecurityDescriptor(context.SingleArgument), typeof(JobRights));
        }

        public static void ShowQueueSD(CommandContext context)
        {
            DisplaySecurityDescriptor(new RawSecurityDescriptor(context.SingleArgument), typeof(QueueRights));
        }

        public static void ShowServerSD(CommandContext context)
        {
            DisplaySecurityDescriptor(new RawSecurityDescriptor(context.SingleArgument), typeof(ServerRights));
        }

        public static void Run(CommandContext context)
        {
            // Both are assigned in every branch below, and the job check wins when a job and a
            // queue are both given.
            ObjectSecurity security;
            Type accessRightType;
            if (context.JobSpecified)
            {
                var job = context.Job;
                job.Refresh();
                Console.WriteLine($"Job \"{job.Name}\" permissions:");
                security = job.GetAccessControl();
                accessRightType = typeof(JobRights);
            }
            else if (context.QueueSpecified)
            {
                var queue = context.Queue;
                queue.Refresh();
                Console.WriteLine($"Queue \"{queue.Name}\" permissions:");
                security = queue.GetAccessControl();
                accessRightType = typeof(QueueRights);
            }
            else
            {
                var manager = context.LocalManager;
                // An empty Host means the local machine, so the machine name is shown instead of a
                // blank.
                Console.WriteLine($"Server \"{(string.IsNullOrEmpty(manager.Host) ? Environment.MachineName : manager.Host)}\" permissions:");
                security = manager.GetAccessControl();
                accessRightType = typeof(ServerRights);
            }
            // Rebuilding a RawSecurityDescriptor from the binary form at offset 0 lets live
            // objects share the same display code as parsed SDDL strings.
            DisplaySecurityDescriptor(new RawSecurityDescriptor(security.GetSecurityDescriptorBinaryForm(), 0), accessRightType);
        }

        private static string GetUserNameFromSid(string sid)
        {
            var id = new SecurityIdentifier(sid);
            var account = (NTAccount)id.Translate(typeof(NTAccount));
            return account.Value;
        }

        private static void DisplaySecurityDescriptor(RawSecurityDescriptor sd, Type accessRightType)
        {
            // Control flags are printed by name and as zero-padded 8-digit hex; a zero value
            // prints nothing.
            if (sd.ControlFlags != 0)
                Console.WriteLine($"     Flags: {sd.ControlFlags}  0x{(int)sd.ControlFlags:X8}");
            if (sd.Group != null)
                Console.WriteLine($"     Group: {sd.Group.Translate(typeof(NTAccount))}  {sd.Group}");
            if (sd.Owner != null)
                Console.WriteLine($"     Owner: {sd.Owner.Translate(typeof(NTAccount))}  {sd.Owner}");
            // Without a DACL only the header lines are printed, because the revision and the
            // entries both come from it.
            var dacl = sd.DiscretionaryAcl;
            if (dacl != null)
            {
                Console.WriteLine($"  Revision: {dacl.Revision}");
                var enumerator = dacl.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var ace = (CommonAce)enumerator.Current;
                    Console.Write("    ");
                    // Inherited entries get a dark grey marker before their ALLOW, DENY, ALARM or
                    // AUDIT word.
                    if (ace.IsInherited)
                    {
                        // The setter restores the previous colour on dispose, so only the word
                        // itself is coloured.
                        using (new ConsoleForegroundColorSetter(ConsoleColor.DarkGray))
                        {
                            Console.Write("INHERITED ");
                        }
                    }
                    // Qualifiers not listed here print no word, but the account line still
                    // follows.
                    switch (ace.AceQualifier)
                    {
                    case AceQualifier.AccessAllowed:
                        using (new ConsoleForegroundColorSetter(ConsoleColor.Green))
                        {
                            Console.Write("ALLOW ");
                        }
                        break;
                    case AceQualifier.AccessDenied:
                        using (new ConsoleForegroundColorSetter(ConsoleColor.Red))
                        {
                            Console.Write("DENY ");
                        }
                        break;
                    case AceQualifier.SystemAlarm:
                        using (new ConsoleForegroundColorSetter(ConsoleColor.Yellow))
                        {
                            Console.Write("ALARM ");
                        }
                        break;
                    case AceQualifier.SystemAudit:
                        using (new ConsoleForegroundColorSetter(ConsoleColor.Magenta))
                        {
                            Console.Write("AUDIT ");
                        }
                        break;
                    }

                    string accountName;
                    // A SID with no account mapping prints as <unknown> next to its raw SID
                    // string, and the listing continues.
                    try { accountName = ace.SecurityIdentifier.Translate(typeof(NTAccount)).ToString(); }
                    catch (IdentityNotMappedException) { accountName = "<unknown>"; }
                    Console.WriteLine($" {accountName}  {ace.SecurityIdentifier}");
                    // The Inherited flag on its own is skipped because the INHERITED marker
                    // already shows it.
                    if (ace.AceFlags != AceFlags.None && ace.AceFlags != AceFlags.Inherited)
                        Console.WriteLine($"            Flags: {ace.AceFlags}  0x{(int)ace.AceFlags:X8}");
                    if (ace.AuditFlags != AuditFlags.None)
                        Console.WriteLine($"            Audit: {ace.AuditFlags}  0x{(int)ace.AuditFlags:X8}");
                    if (ace.InheritanceFlags != InheritanceFlags.None)
                        Console.WriteLine($"      Inheritance: {ace.InheritanceFlags}  0x{(int)ace.InheritanceFlags:X8}");
                    if (ace.PropagationFlags != PropagationFlags.None)
                        Console.WriteLine($"      Propagation: {ace.PropagationFlags}  0x{(int)ace.PropagationFlags:X8}");
                    if (ace.AccessMask != 0)
                    {
                        // No newline is written here, so the first right appears on this line; the
                        // 19-space prefix used afterwards lines later rights up under it.
                        Console.Write($"      Access mask: ");

                        var prefix = string.Empty;
                        // The mask is cast to the object's rights enum and split into individual
                        // flag names, sorted alphabetically for stable output.
                        var names = EnumHelper.GetIndividualNames((Enum)Enum.ToObject(accessRightType, ace.AccessMask)).OrderBy(s => s);
                        var mask = ace.AccessMask;
                        foreach (var value in names)
                        {
                            var numericValue = (int)Enum.Parse(accessRightType, value);
                            // Each recognised right clears its bits from the copy, so whatever
                            // remains has no name in the enum; e.g. mask 0x7 with named rights 0x1
                            // and 0x2 leaves 0x4, which is printed as <unknown>.
                            mask &= ~numericValue;
                            Console.WriteLine($"{prefix}0x{numericValue:X8}  {value}");
                            if (string.IsNullOrEmpty(prefix))
                                prefix = "                   ";
                        }
                        // If no name matched, prefix is still empty and the unknown bits are
                        // printed on the Access mask line itself.
                        if (mask != 0)
                            Console.WriteLine($"{prefix}0x{mask:X8}  <unknown>");
                    }
                }
            }
        }
    }
}
