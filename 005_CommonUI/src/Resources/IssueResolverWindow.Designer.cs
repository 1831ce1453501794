namespace CommonUI.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class IssueResolverWindow {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal IssueResolverWindow() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CommonUI.Resources.IssueResolverWindow", typeof(IssueResolverWindow).Assembly);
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

        internal static string QueuePausedDescription {
            get {
                return ResourceManager.GetString("QueuePausedDescription", resourceCulture);
            }
        }

        internal static string QueuePausedIssue {
            get {
                return ResourceManager.GetString("QueuePausedIssue", resourceCulture);
            }
        }

        internal static string QueueWithoutDriverDescription {
            get {
                return ResourceManager.GetString("QueueWithoutDriverDescription", resourceCulture);
            }
        }

        internal static string QueueWithoutDriverIssue {
            get {
                return ResourceManager.GetString("QueueWithoutDriverIssue", resourceCulture);
            }
        }
    }
}
