using System.Windows.Input;

namespace SubmitJob
{
    /// <summary>
    /// A tag of the job name's tag menu.
    /// </summary>
    public sealed class TagViewModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Inserts the tag (its name is the parameter) into the job name.
        /// </summary>
        public ICommand InsertTag { get; set; }
    }
}
