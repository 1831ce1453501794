/*
 * Shows a job's tasks and status messages, and re-reads the messages whenever the shown job raises
 * PropertyChanged. Show unhooks the previous job before hooking the new one, so only one job is
 * followed at a time. Passing null clears both lists.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Print3dMonitor
{
    /// <summary>
    ///   Shows the tasks and the log messages of a job, following its updates.
    /// </summary>
    public partial class JobLogView : UserControl
    {
        private JobViewModel _job;

        public JobLogView()
        {
            InitializeComponent();
        }

        internal void Show(JobViewModel job)
        {
            if (_job != null)
                _job.PropertyChanged -= JobChanged;
            _job = job;
            if (_job != null)
                _job.PropertyChanged += JobChanged;

            TaskList.ItemsSource = job?.Tasks;
            MessageList.ItemsSource = job?.StatusMessages;
        }

        private void JobChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change, whatever its name, rebinds the message list.
            MessageList.ItemsSource = _job.StatusMessages;
        }
    }
}
