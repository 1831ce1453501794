namespace CommonUI.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SecurityEditor {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal SecurityEditor() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CommonUI.Resources.SecurityEditor", typeof(SecurityEditor).Assembly);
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

        internal static string ApplyToJob {
            get {
                return ResourceManager.GetString("ApplyToJob", resourceCulture);
            }
        }

        internal static string ApplyToQueue {
            get {
                return ResourceManager.GetString("ApplyToQueue", resourceCulture);
            }
        }

        internal static string ApplyToQueueAndJobs {
            get {
                return ResourceManager.GetString("ApplyToQueueAndJobs", resourceCulture);
            }
        }

        internal static string ApplyToJobsOnly {
            get {
                return ResourceManager.GetString("ApplyToJobsOnly", resourceCulture);
            }
        }

        internal static string ApplyToServer {
            get {
                return ResourceManager.GetString("ApplyToServer", resourceCulture);
            }
        }

        internal static string ChangePermissions {
            get {
                return ResourceManager.GetString("ChangePermissions", resourceCulture);
            }
        }

        internal static string FullControl {
            get {
                return ResourceManager.GetString("FullControl", resourceCulture);
            }
        }

        internal static string ManageJobPermission {
            get {
                return ResourceManager.GetString("ManageJobPermission", resourceCulture);
            }
        }

        internal static string ManageQueuePermission {
            get {
                return ResourceManager.GetString("ManageQueuePermission", resourceCulture);
            }
        }

        internal static string ManageServerPermission {
            get {
                return ResourceManager.GetString("ManageServerPermission", resourceCulture);
            }
        }

        internal static string PrintPermission {
            get {
                return ResourceManager.GetString("PrintPermission", resourceCulture);
            }
        }

        internal static string ProcessPermission {
            get {
                return ResourceManager.GetString("ProcessPermission", resourceCulture);
            }
        }

        internal static string ReadPermissions {
            get {
                return ResourceManager.GetString("ReadPermissions", resourceCulture);
            }
        }

        internal static string TakeOwnership {
            get {
                return ResourceManager.GetString("TakeOwnership", resourceCulture);
            }
        }

        internal static string ViewJobPermission {
            get {
                return ResourceManager.GetString("ViewJobPermission", resourceCulture);
            }
        }

        internal static string ViewQueuePermission {
            get {
                return ResourceManager.GetString("ViewQueuePermission", resourceCulture);
            }
        }

        internal static string ViewServerPermission {
            get {
                return ResourceManager.GetString("ViewServerPermission", resourceCulture);
            }
        }
    }
}
