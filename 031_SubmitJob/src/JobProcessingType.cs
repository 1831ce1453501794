namespace SubmitJob
{
    /// <summary>
    /// What the submitted job does with its files; a driver or printer may prefer one through its "PreferredJobProcessingType" property.
    /// </summary>
    public enum JobProcessingType
    {
        None,
        Preprocess,
        Print
    }
}
