using System.Linq;
using Zendeno;

namespace Print3dMonitor
{
    internal sealed class JobTaskViewModel : JobTaskViewModelBase
    {
        public JobTaskViewModel(JobTask jobTask)
        {
            SystemTask = jobTask;
        }

        public JobTask SystemTask { get; private set; }

        /// <summary>
        ///   Takes the values of a newer view model of the same task, telling the view about those that changed.
        /// </summary>
        public void Update(JobTaskViewModel that)
        {
            SystemTask = that.SystemTask;

            foreach (var p in typeof(JobTaskViewModelBase).GetProperties().Where(p => p.CanWrite))
            {
                var otherValue = p.GetValue(that, null);
                if (!Equals(p.GetValue(this, null), otherValue))
                {
                    p.SetValue(this, otherValue, null);
                    RaisePropertyChanged(p.Name);
                }
            }
        }
    }
}
