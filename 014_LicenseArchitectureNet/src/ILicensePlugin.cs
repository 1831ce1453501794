/*
 * Declares a disposable plugin that hands out separate check, management, counter and callback
 * interfaces.
 */
using System;

namespace LicenseArchitectureNet
{
    /// <summary>
    /// License plugin interface
    /// </summary>
    public interface ILicensePlugin : IDisposable
    {
        ILicenseCheck GetCheckInterface();

        ILicenseManagement GetManagementInterface();

        ILicenseCounterCheck GetLicenseCounterInterface();


        ILicenseCallbacks GetCallbacksInterface();
    }

}
