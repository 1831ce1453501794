namespace CommonUI.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class PrinterSettingsWindow {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal PrinterSettingsWindow() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CommonUI.Resources.PrinterSettingsWindow", typeof(PrinterSettingsWindow).Assembly);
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

        internal static string ApplyingPrinterChanges {
            get {
                return ResourceManager.GetString("ApplyingPrinterChanges", resourceCulture);
            }
        }

        internal static string ConfiguringPrinter {
            get {
                return ResourceManager.GetString("ConfiguringPrinter", resourceCulture);
            }
        }

        internal static string ExportingPrinterConfiguration {
            get {
                return ResourceManager.GetString("ExportingPrinterConfiguration", resourceCulture);
            }
        }

        internal static string GettingPrinterInformation {
            get {
                return ResourceManager.GetString("GettingPrinterInformation", resourceCulture);
            }
        }

        internal static string ImportingPrinterConfiguration {
            get {
                return ResourceManager.GetString("ImportingPrinterConfiguration", resourceCulture);
            }
        }

        internal static string NoneDriver {
            get {
                return ResourceManager.GetString("NoneDriver", resourceCulture);
            }
        }

        internal static string PrinterConfigurationFileFilter {
            get {
                return ResourceManager.GetString("PrinterConfigurationFileFilter", resourceCulture);
            }
        }
    }
}
