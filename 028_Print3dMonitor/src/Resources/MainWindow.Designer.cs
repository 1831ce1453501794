namespace Print3dMonitor.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MainWindow {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal MainWindow() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Print3dMonitor.Resources.MainWindow", typeof(MainWindow).Assembly);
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

        internal static string JobTaskBuild {
            get {
                return ResourceManager.GetString("JobTaskBuild", resourceCulture);
            }
        }

        internal static string JobTaskPreprocess {
            get {
                return ResourceManager.GetString("JobTaskPreprocess", resourceCulture);
            }
        }

        internal static string JobTaskTransfer {
            get {
                return ResourceManager.GetString("JobTaskTransfer", resourceCulture);
            }
        }

        internal static string JobTaskUpload {
            get {
                return ResourceManager.GetString("JobTaskUpload", resourceCulture);
            }
        }
    }
}
