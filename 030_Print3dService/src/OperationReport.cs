using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Print3d.Reporting
{
    /// <summary>
    /// The report of an operation (a job task or a print in a device state): description, progress and named values.
    /// </summary>
    /// <remarks>
    /// XML form: <c>&lt;Operation description="..." progress="0.5"&gt;&lt;Value name="UploadId"&gt;...&lt;/Value&gt;&lt;/Operation&gt;</c>.
    /// </remarks>
    public sealed class OperationReport
    {
        internal const string ElementName = "Operation";
        private readonly XElement _element;

        public OperationReport(string description)
        {
            _element = new XElement(ElementName, new XAttribute("description", description ?? string.Empty));
        }

        internal OperationReport(XElement element)
        {
            _element = element;
        }

        public string Description => (string)_element.Attribute("description");

        /// <summary>
        /// Gets or sets the progress from 0 to 1.
        /// </summary>
        public double Progress
        {
            get { return (double?)_element.Attribute("progress") ?? 0; }
            set { _element.SetAttributeValue("progress", value.ToString("R", CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets a named value of the report, or <c>null</c>.
        /// </summary>
        public string this[string name] =>
            (string)_element.Elements("Value").FirstOrDefault(e => (string)e.Attribute("name") == name);

        public override string ToString() => _element.ToString(SaveOptions.DisableFormatting);
    }
}
