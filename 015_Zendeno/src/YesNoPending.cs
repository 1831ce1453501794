namespace Zendeno
{
    /// <summary>
    /// Whether something is available or complete, or not known yet.
    /// </summary>
    public enum YesNoPending
    {
        Pending,
        Yes,
        No,
    }
}
