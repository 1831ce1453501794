namespace Nordeno.TelemetryServices.Tracking.Schemas
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nordeno.com/TelemetryServices/Configuration")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nordeno.com/TelemetryServices/Configuration", IsNullable=false)]
    public class TelemetryConfiguration
    {
        private string userIdField;

        public string UserId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                this.userIdField = value;
            }
        }
    }
}
