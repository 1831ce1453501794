namespace LicenseArchitectureNet
{
    /// <summary>
    /// This class holds information about license and product module
    /// </summary>
    public class LicenseModule
    {

        /// <summary>
        /// Both properties stay null until set; the constructor assigns nothing.
        /// </summary>
        public string ModuleName { get; set; }

        public string ModuleVersion { get; set; }

        /// <summary>
        /// Standard constructor
        /// </summary>
        public LicenseModule()
        {
        }

    }
}
