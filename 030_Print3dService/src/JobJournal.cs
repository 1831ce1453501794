#if !NETFRAMEWORK
#endif

namespace Print3dService {
  internal struct JobJournal
  {
    #region Methods

    internal void RecordChange(JobSyncChange change)
    {
      _currentChanges |= change;
    }

    internal JobSyncChange FreezeChanges()
    {
      _frozenChanges |= _currentChanges;
      _currentChanges = JobSyncChange.None;
      return _frozenChanges;
    }

    internal void DiscardFrozenChanges()
    {
      _frozenChanges = JobSyncChange.None;
    }

    #endregion

    #region Properties

    internal JobSyncChange Changes
    {
      get
      {
        return _frozenChanges | _currentChanges;
      }
    }

    #endregion

    #region Privates

    private JobSyncChange _frozenChanges;
    private JobSyncChange _currentChanges;

    #endregion
  }
}
