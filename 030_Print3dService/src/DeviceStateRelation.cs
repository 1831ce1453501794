namespace Print3dService
{
    /// <summary>
    /// How a device state relates to the state reported before it.
    /// </summary>
    internal enum DeviceStateRelation
    {
        /// <summary>The state directly follows the prior one.</summary>
        Following,
        /// <summary>The state follows the prior one, but states between them are missing.</summary>
        AfterFollowing,
        /// <summary>The state starts a new sequence (e.g. the monitor restarted).</summary>
        NewSequence,
        /// <summary>The state is older than the prior one.</summary>
        Outdated,
        /// <summary>The state is the prior one.</summary>
        Same,
    }
}
