namespace Print3dManager.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class StorageCleanerView {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal StorageCleanerView() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Print3dManager.Resources.StorageCleanerView", typeof(StorageCleanerView).Assembly);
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

        internal static string AnalyzingStatus {
            get {
                return ResourceManager.GetString("AnalyzingStatus", resourceCulture);
            }
        }

        internal static string CleaningStatus {
            get {
                return ResourceManager.GetString("CleaningStatus", resourceCulture);
            }
        }

        internal static string CleanupCompletedText {
            get {
                return ResourceManager.GetString("CleanupCompletedText", resourceCulture);
            }
        }

        internal static string CleanupConfirmationText {
            get {
                return ResourceManager.GetString("CleanupConfirmationText", resourceCulture);
            }
        }

        internal static string JunkDescription {
            get {
                return ResourceManager.GetString("JunkDescription", resourceCulture);
            }
        }

        internal static string JunkTitle {
            get {
                return ResourceManager.GetString("JunkTitle", resourceCulture);
            }
        }

        internal static string OldLogsDescription {
            get {
                return ResourceManager.GetString("OldLogsDescription", resourceCulture);
            }
        }

        internal static string OldLogsTitle {
            get {
                return ResourceManager.GetString("OldLogsTitle", resourceCulture);
            }
        }

        internal static string RemoteJobDataDescription {
            get {
                return ResourceManager.GetString("RemoteJobDataDescription", resourceCulture);
            }
        }

        internal static string RemoteJobDataTitle {
            get {
                return ResourceManager.GetString("RemoteJobDataTitle", resourceCulture);
            }
        }

        internal static string StartingServiceStatus {
            get {
                return ResourceManager.GetString("StartingServiceStatus", resourceCulture);
            }
        }

        internal static string StoppingServiceStatus {
            get {
                return ResourceManager.GetString("StoppingServiceStatus", resourceCulture);
            }
        }
    }
}
