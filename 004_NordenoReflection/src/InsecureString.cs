namespace Nordeno.Security {
    /// <summary>
    /// Marks a string member that may carry any text, so that the insecure string validator passes it as it is.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue, AllowMultiple = false)]
    public sealed class InsecureStringAttribute : System.Attribute {
    }
}
