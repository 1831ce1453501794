namespace Nordeno.ServiceModel {
    /// <summary>
    /// Rejects service operations whose data carry characters that XML cannot hold; members marked
    /// with <see cref="Nordeno.Security.InsecureStringAttribute"/> pass as they are.
    /// </summary>
    public sealed class XmlInsecureStringValidator : System.ServiceModel.Description.IEndpointBehavior, System.ServiceModel.Dispatcher.IParameterInspector {
        public static readonly XmlInsecureStringValidator Default = new XmlInsecureStringValidator();

        private XmlInsecureStringValidator() {
        }

        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters) {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime) {
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher) {
            foreach (System.ServiceModel.Dispatcher.DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations) {
                operation.ParameterInspectors.Add(this);
            }
        }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint) {
        }

        object System.ServiceModel.Dispatcher.IParameterInspector.BeforeCall(string operationName, object[] inputs) {
            Validate(inputs, operationName);
            return null;
        }

        void System.ServiceModel.Dispatcher.IParameterInspector.AfterCall(string operationName, object[] outputs, object returnValue, object correlationState) {
            Validate(outputs, operationName);
            Validate(returnValue, operationName);
        }

        private static void Validate(object value, string path) {
            if ((value == null) || value.GetType().IsPrimitive || value.GetType().IsEnum) {
                return;
            }
            if (value is string text) {
                try {
                    System.Xml.XmlConvert.VerifyXmlChars(text);
                } catch (System.Xml.XmlException e) {
                    throw new System.ServiceModel.FaultException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", path, e.Message));
                }
                return;
            }
            System.Type type = value.GetType();
            if (value is System.Collections.IEnumerable items) {
                if (!type.IsArray || !type.GetElementType().IsPrimitive) {
                    foreach (object item in items) {
                        Validate(item, path);
                    }
                }
                return;
            }
            bool keyValuePair = type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.KeyValuePair<,>));
            if (!keyValuePair && (type.Namespace ?? string.Empty).StartsWith("System", System.StringComparison.Ordinal)) {
                return;
            }
            foreach (System.Reflection.PropertyInfo property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)) {
                if (property.CanRead && (property.GetIndexParameters().Length == 0) && !property.IsDefined(typeof(Nordeno.Security.InsecureStringAttribute), true)) {
                    Validate(property.GetValue(value, null), path + "." + property.Name);
                }
            }
        }
    }
}
