namespace Print3dManager.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class PageInstall {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal PageInstall() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Print3dManager.Resources.PageInstall", typeof(PageInstall).Assembly);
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

        internal static string AddingDevice {
            get {
                return ResourceManager.GetString("AddingDevice", resourceCulture);
            }
        }

        internal static string AddingPrinter {
            get {
                return ResourceManager.GetString("AddingPrinter", resourceCulture);
            }
        }

        internal static string ConfiguringPrinter {
            get {
                return ResourceManager.GetString("ConfiguringPrinter", resourceCulture);
            }
        }

        internal static string PrinterAdded {
            get {
                return ResourceManager.GetString("PrinterAdded", resourceCulture);
            }
        }
    }
}
