using System;

namespace LicenseArchitectureNet
{
    /// <summary>
    /// License callbacks interface
    /// </summary>
    public interface ILicenseCallbacks : IDisposable
    {
    }

}
