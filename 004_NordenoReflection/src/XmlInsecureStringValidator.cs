/*
 * During the endpoint's Validate, attaches itself as an operation behavior to each contract
 * operation. Its operation-level ApplyDispatchBehavior then wraps that operation's invoker in
 * ValidatingInvoker. The invoker walks the inputs before the call, and the outputs and result
 * after it, through the recursive static Validate. Validate throws a fault naming the operation
 * and property path at the first string holding a character XML cannot carry. One shared Default
 * instance is used, and the constructor is private.
 */
namespace Nordeno.ServiceModel {
    /// <summary>
    /// Rejects service operations whose data carry characters that XML cannot hold; members marked
    /// with <see cref="Nordeno.Security.InsecureStringAttribute"/> pass as they are.
    /// </summary>
    public sealed class XmlInsecureStringValidator : System.ServiceModel.Description.IEndpointBehavior, System.ServiceModel.Description.IOperationBehavior {
        public static readonly XmlInsecureStringValidator Default = new XmlInsecureStringValidator();

        private XmlInsecureStringValidator() {
        }

        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters) {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime) {
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher) {
        }

        /// <summary>
        /// Adds the validator to each operation, whose behaviors are applied after the endpoint's and set the invoker.
        /// </summary>
        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint) {
            foreach (System.ServiceModel.Description.OperationDescription operation in endpoint.Contract.Operations) {
                // Checking by type keeps an operation from getting the behavior twice, which would
                // wrap its invoker twice.
                if (!operation.Behaviors.Contains(typeof(XmlInsecureStringValidator))) {
                    operation.Behaviors.Add(this);
                }
            }
        }

        void System.ServiceModel.Description.IOperationBehavior.AddBindingParameters(System.ServiceModel.Description.OperationDescription operationDescription, System.ServiceModel.Channels.BindingParameterCollection bindingParameters) {
        }

        void System.ServiceModel.Description.IOperationBehavior.ApplyClientBehavior(System.ServiceModel.Description.OperationDescription operationDescription, System.ServiceModel.Dispatcher.ClientOperation clientOperation) {
        }

        void System.ServiceModel.Description.IOperationBehavior.ApplyDispatchBehavior(System.ServiceModel.Description.OperationDescription operationDescription, System.ServiceModel.Dispatcher.DispatchOperation dispatchOperation) {
            dispatchOperation.Invoker = new ValidatingInvoker(dispatchOperation.Invoker, operationDescription.Name);
        }

        void System.ServiceModel.Description.IOperationBehavior.Validate(System.ServiceModel.Description.OperationDescription operationDescription) {
        }

        private static void Validate(object value, string path) {
            // Null, primitive and enum values carry no text and end this branch of the walk.
            if ((value == null) || value.GetType().IsPrimitive || value.GetType().IsEnum) {
                return;
            }
            if (value is string text) {
                try {
                    // Throws XmlException at the first character outside the XML character range,
                    // such as U+0001. Its message is appended to the path, as in "Save.Name: ...".
                    System.Xml.XmlConvert.VerifyXmlChars(text);
                } catch (System.Xml.XmlException e) {
                    var fault = new System.ServiceModel.FaultException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", path, e.Message));
                    // Mono's dispatcher answers with a fault only for an exception wrapped as the invoked method's.
                    throw (System.Type.GetType("Mono.Runtime") != null) ? new System.Reflection.TargetInvocationException(fault) : (System.Exception)fault;
                }
                return;
            }
            System.Type type = value.GetType();
            // Strings were handled above; without that order a string would be walked here as
            // characters. Elements keep the same path, with no index appended. Arrays of
            // primitives, such as byte[], are skipped without iterating.
            if (value is System.Collections.IEnumerable items) {
                if (!type.IsArray || !type.GetElementType().IsPrimitive) {
                    foreach (object item in items) {
                        Validate(item, path);
                    }
                }
                return;
            }
            bool keyValuePair = type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.KeyValuePair<,>));
            // Types in namespaces starting with "System" (DateTime, Guid, Uri) are not descended
            // into. KeyValuePair is the exception, so a dictionary's entries have their Key and
            // Value checked. A type with no namespace is descended into.
            if (!keyValuePair && (type.Namespace ?? string.Empty).StartsWith("System", System.StringComparison.Ordinal)) {
                return;
            }
            foreach (System.Reflection.PropertyInfo property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)) {
                // Readable, non-indexed public instance properties are followed unless marked
                // InsecureStringAttribute, including through inheritance. For operation Save with
                // a Customer input, inputs → Customer → Name is checked under the path
                // "Save.Name".
                if (property.CanRead && (property.GetIndexParameters().Length == 0) && !property.IsDefined(typeof(Nordeno.Security.InsecureStringAttribute), true)) {
                    Validate(property.GetValue(value, null), path + "." + property.Name);
                }
            }
        }

        /// <summary>
        /// Validates the inputs, outputs and result of the operation it wraps.
        /// </summary>
        private sealed class ValidatingInvoker : System.ServiceModel.Dispatcher.IOperationInvoker {
            private readonly System.ServiceModel.Dispatcher.IOperationInvoker _invoker;
            private readonly string _operationName;

            public ValidatingInvoker(System.ServiceModel.Dispatcher.IOperationInvoker invoker, string operationName) {
                _invoker = invoker;
                _operationName = operationName;
            }

            public bool IsSynchronous {
                get {
                    // Delegated unchanged, so the wrapper keeps the wrapped invoker's synchronous
                    // or asynchronous dispatch.
                    return _invoker.IsSynchronous;
                }
            }

            public object[] AllocateInputs() {
                return _invoker.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs) {
                // Inputs are checked before the call, so the operation does not run on rejected
                // text. Outputs and result are checked afterwards, so a rejected value raises a
                // fault in place of the reply.
                Validate(inputs, _operationName);
                object result = _invoker.Invoke(instance, inputs, out outputs);
                Validate(outputs, _operationName);
                Validate(result, _operationName);
                return result;
            }

            public System.IAsyncResult InvokeBegin(object instance, object[] inputs, System.AsyncCallback callback, object state) {
                // The asynchronous path splits the checks: inputs at the beginning, outputs and
                // result in InvokeEnd.
                Validate(inputs, _operationName);
                return _invoker.InvokeBegin(instance, inputs, callback, state);
            }

            public object InvokeEnd(object instance, out object[] outputs, System.IAsyncResult result) {
                object value = _invoker.InvokeEnd(instance, out outputs, result);
                Validate(outputs, _operationName);
                Validate(value, _operationName);
                return value;
            }
        }
    }
}
