/*
 * Exposes print-queue setup to COM clients by turning string ids into Guids and forwarding each
 * call to a Configurator bound to a local service endpoint. Every method is an explicit interface
 * implementation, so callers reach it only through IBuildProcessorSetup or IBuildProcessorSetup3.
 * Returned ids go back out as Guid strings, and queue creation strips a marker from the queue name
 * to set the non-browsable flag.
 */
using Nordeno.Reflection;
using Print3dService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Nordeno
{
    /// <summary>
    /// Late-bound interface that the class names as its default COM interface, so clients creating
    /// the object by its ProgId see these members.
    /// </summary>
    [Guid("45BDDCE5-03F5-43A4-BB2C-8601BD44CEA1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CLSCompliant(true)]
    [ComVisible(true)]
    public interface IBuildProcessorSetup
    {
        string RegisterDevice(string name, string modelId);
        void UnregisterDevice(string deviceId);

        string RegisterDriver(string driverDefinitionFile);
        void UnregisterDriver(string driverId);

        void AssignDriver(string queueId, string driverId);
        string CreateQueue(string name, string deviceId, string driverId);
        void DeleteQueue(string queueId);

        string GetSystemVersion();
    }

	/// <summary>
	/// Clients reach this interface by querying the object for it; its arrays travel as SAFEARRAYs
	/// of VARIANT whose elements must be Guid strings.
	/// </summary>
	[Guid("C45C8199-1CC2-4E1C-A2D9-19F81476E5A6")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[CLSCompliant(true)]
	[ComVisible(true)]
	public interface IBuildProcessorSetup3
	{
		[return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]
		Array GetDependentQueues([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]Array driverIds);
		[return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]
		Array GetBusyQueues([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]Array driverIds);
		void UnassignDriver(string driverId);
	}

	[Guid("6D6E8700-3103-4F69-A86E-668DA6B65492")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IBuildProcessorSetup))]
    [ProgId("Nordeno.BuildProcessor.Setup")]
    [CLSCompliant(true)]
    [ComVisible(true)]
    public sealed class BuildProcessorSetup : IBuildProcessorSetup, IBuildProcessorSetup3
    {
        private const string _nonBrowsableQueueTag = @"[[NonBrowsable]]";

        /// <summary>
        /// Every instance talks to port 45118 on the local machine, and each call opens its own
        /// channel, so no connection is held between calls.
        /// </summary>
        private readonly Configurator _configurator = new Configurator(@"localhost", 45118);

        Configurator Configurator
        {
            get { return _configurator; }
        }

        /// <summary>
        /// Removes only the first case-insensitive occurrence of tag and reports whether one was
        /// found; for example "Lab[[nonbrowsable]]" becomes "Lab" and returns true, while a second
        /// copy of the tag would stay in the name.
        /// </summary>
        static bool TryExtractTag(ref string name, string tag)
        {
            int index = name.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                name = name.Remove(index, tag.Length);
                return true;
            }

            return false;
        }

        string IBuildProcessorSetup.RegisterDevice(string name, string modelId)
        {
            Guid id = Configurator.RegisterDevice(new DeviceCreationInformation
            {
                Name = name,
                ModelId = Guid.Parse(modelId)
            });

            return id.ToString();
        }

        void IBuildProcessorSetup.UnregisterDevice(string deviceId)
        {
            Configurator.UnregisterDevice(Guid.Parse(deviceId));
        }

        string IBuildProcessorSetup.RegisterDriver(string driverDefinitionFile)
        {
            return Configurator.RegisterDriver(driverDefinitionFile).ToString();
        }

        /// <summary>
        /// Passing true turns a service report that this very driver does not exist into a trace
        /// warning instead of an error.
        /// </summary>
        void IBuildProcessorSetup.UnregisterDriver(string driverId)
        {
            Configurator.UnregisterDriver(Guid.Parse(driverId), true);
        }

        /// <summary>
        /// The queue id is parsed before either branch, so a malformed one fails first; a null or
        /// empty driver id removes the queue's Function-class driver instead of adding one.
        /// </summary>
        void IBuildProcessorSetup.AssignDriver(string queueId, string driverId)
        {
            var queueGuid = Guid.Parse(queueId);
            if (string.IsNullOrEmpty(driverId))
            {
                Configurator.UnassignFunctionDriver(queueGuid, true);
            }
            else
            {
                Configurator.UpdateDriverSetup(queueGuid, new QueueDriverSetupUpdate
                {
                    AddDriverIds = new[] {Guid.Parse(driverId)}
                },
                true);
            }
        }

        string IBuildProcessorSetup.CreateQueue(string name, string deviceId, string driverId)
        {
            // Runs before registration so the queue is created under the name without the tag.
            bool nonBrowsable = TryExtractTag(ref name, _nonBrowsableQueueTag);

            Guid queueGuid = Configurator.RegisterQueue(new QueueCreationInformation
            {
                DeviceId = Guid.Parse(deviceId),
                DriverIds = new[] { Guid.Parse(driverId) },
                Name = name,
                NonBrowsable = nonBrowsable
            });

            return queueGuid.ToString();
        }

        void IBuildProcessorSetup.DeleteQueue(string queueId)
        {
            Configurator.UnregisterQueue(Guid.Parse(queueId));
        }

        string IBuildProcessorSetup.GetSystemVersion()
        {
            return AssemblyHelper.GetAssemblyVersion(GetType()).ToString();
        }

        Array IBuildProcessorSetup3.GetDependentQueues(Array driverIds)
        {
            return Configurator.GetDependentQueues(driverIds.Cast<string>().Select(id => Guid.Parse(id)))
                .Select(id => id.ToString()).ToArray<object>();
        }

        /// <summary>
        /// Unlike GetDependentQueues this forwards a null array as a null driver list, and it asks
        /// the service to leave idle queues out.
        /// </summary>
        Array IBuildProcessorSetup3.GetBusyQueues(Array driverIds)
        {
            return Configurator.GetBusyQueues(driverIds?.Cast<string>().Select(Guid.Parse))
                .Select(id => id.ToString()).ToArray<object>();
        }

        /// <summary>
        /// Guid.Empty is the same queue id the parameterless GetDriverSetup uses; the final true
        /// turns a missing-driver fault for this id into a trace warning.
        /// </summary>
        void IBuildProcessorSetup3.UnassignDriver(string driverId)
        {
            Configurator.UpdateDriverSetup(Guid.Empty, new QueueDriverSetupUpdate
            {
                RemoveDriverIds = new[] {Guid.Parse(driverId)}
            },
            true, true);
        }
    }
}
