namespace Print3dMonitor.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class JobLogView {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal JobLogView() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Print3dMonitor.Resources.JobLogView", typeof(JobLogView).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string LogEntrySeverity_Error {
            get {
                return ResourceManager.GetString("LogEntrySeverity_Error", resourceCulture);
            }
        }

        internal static string LogEntrySeverity_Information {
            get {
                return ResourceManager.GetString("LogEntrySeverity_Information", resourceCulture);
            }
        }

        internal static string LogEntrySeverity_Warning {
            get {
                return ResourceManager.GetString("LogEntrySeverity_Warning", resourceCulture);
            }
        }
    }
}
