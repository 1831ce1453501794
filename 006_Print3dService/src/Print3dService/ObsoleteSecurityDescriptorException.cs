/*
 * Signals rejected outdated security settings with a fixed localized message;
 * StorageNull.SetSecurityDescriptor throws it for revisions that are not newer.
 */
using Nordeno.Globalization;
using System;

namespace Print3dService
{
    public sealed class ObsoleteSecurityDescriptorException : ApplicationException
    {
        public ObsoleteSecurityDescriptorException() : base(Localization.LOCALIZE("Cannot apply obsolete security settings."))
        { }
    }
}
