namespace Bootstrapper.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class MainWindow {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MainWindow() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Bootstrapper.Resources.MainWindow", typeof(MainWindow).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AbortJobsButton {
            get {
                return ResourceManager.GetString("AbortJobsButton", resourceCulture);
            }
        }
        
        public static string AcceptLicense {
            get {
                return ResourceManager.GetString("AcceptLicense", resourceCulture);
            }
        }
        
        public static string AskToProceed {
            get {
                return ResourceManager.GetString("AskToProceed", resourceCulture);
            }
        }
        
        public static string CancelButton {
            get {
                return ResourceManager.GetString("CancelButton", resourceCulture);
            }
        }
        
        public static string ContinueButton {
            get {
                return ResourceManager.GetString("ContinueButton", resourceCulture);
            }
        }
        
        public static string CreateDesktopShortcut {
            get {
                return ResourceManager.GetString("CreateDesktopShortcut", resourceCulture);
            }
        }
        
        public static string CreateProgramMenuEntry {
            get {
                return ResourceManager.GetString("CreateProgramMenuEntry", resourceCulture);
            }
        }
        
        public static string CreateStartMenuEntry {
            get {
                return ResourceManager.GetString("CreateStartMenuEntry", resourceCulture);
            }
        }
        
        public static string Detecting {
            get {
                return ResourceManager.GetString("Detecting", resourceCulture);
            }
        }
        
        public static string ErrorRetry {
            get {
                return ResourceManager.GetString("ErrorRetry", resourceCulture);
            }
        }
        
        public static string FailedToInstall {
            get {
                return ResourceManager.GetString("FailedToInstall", resourceCulture);
            }
        }
        
        public static string FailedToRepair {
            get {
                return ResourceManager.GetString("FailedToRepair", resourceCulture);
            }
        }
        
        public static string FailedToUninstall {
            get {
                return ResourceManager.GetString("FailedToUninstall", resourceCulture);
            }
        }
        
        public static string FilesInUseDescription {
            get {
                return ResourceManager.GetString("FilesInUseDescription", resourceCulture);
            }
        }
        
        public static string FilesInUseHeader {
            get {
                return ResourceManager.GetString("FilesInUseHeader", resourceCulture);
            }
        }
        
        public static string FinishButton {
            get {
                return ResourceManager.GetString("FinishButton", resourceCulture);
            }
        }
        
        public static string IgnoreButton {
            get {
                return ResourceManager.GetString("IgnoreButton", resourceCulture);
            }
        }
        
        public static string InstallButton {
            get {
                return ResourceManager.GetString("InstallButton", resourceCulture);
            }
        }
        
        public static string Installed {
            get {
                return ResourceManager.GetString("Installed", resourceCulture);
            }
        }
        
        public static string InstalledCommands {
            get {
                return ResourceManager.GetString("InstalledCommands", resourceCulture);
            }
        }
        
        public static string Installing {
            get {
                return ResourceManager.GetString("Installing", resourceCulture);
            }
        }
        
        public static string LaunchApplication {
            get {
                return ResourceManager.GetString("LaunchApplication", resourceCulture);
            }
        }
        
        public static string LicenseAgreement {
            get {
                return ResourceManager.GetString("LicenseAgreement", resourceCulture);
            }
        }
        
        public static string Maintenance {
            get {
                return ResourceManager.GetString("Maintenance", resourceCulture);
            }
        }
        
        public static string Preparing {
            get {
                return ResourceManager.GetString("Preparing", resourceCulture);
            }
        }
        
        public static string ProceedButton {
            get {
                return ResourceManager.GetString("ProceedButton", resourceCulture);
            }
        }
        
        public static string QueuesInUseDescription {
            get {
                return ResourceManager.GetString("QueuesInUseDescription", resourceCulture);
            }
        }
        
        public static string QueuesInUseHeader {
            get {
                return ResourceManager.GetString("QueuesInUseHeader", resourceCulture);
            }
        }
        
        public static string Repaired {
            get {
                return ResourceManager.GetString("Repaired", resourceCulture);
            }
        }
        
        public static string RepairButton {
            get {
                return ResourceManager.GetString("RepairButton", resourceCulture);
            }
        }
        
        public static string Repairing {
            get {
                return ResourceManager.GetString("Repairing", resourceCulture);
            }
        }
        
        public static string RequiredWindowsComponentMissing {
            get {
                return ResourceManager.GetString("RequiredWindowsComponentMissing", resourceCulture);
            }
        }
        
        public static string RestartPrompt {
            get {
                return ResourceManager.GetString("RestartPrompt", resourceCulture);
            }
        }
        
        public static string RetryButton {
            get {
                return ResourceManager.GetString("RetryButton", resourceCulture);
            }
        }
        
        public static string SelectLanguage {
            get {
                return ResourceManager.GetString("SelectLanguage", resourceCulture);
            }
        }
        
        public static string SetupCanceled {
            get {
                return ResourceManager.GetString("SetupCanceled", resourceCulture);
            }
        }
        
        public static string SourceTitle {
            get {
                return ResourceManager.GetString("SourceTitle", resourceCulture);
            }
        }
        
        public static string TelemetryOption {
            get {
                return ResourceManager.GetString("TelemetryOption", resourceCulture);
            }
        }
        
        public static string Uninstalled {
            get {
                return ResourceManager.GetString("Uninstalled", resourceCulture);
            }
        }
        
        public static string UninstallButton {
            get {
                return ResourceManager.GetString("UninstallButton", resourceCulture);
            }
        }
        
        public static string Uninstalling {
            get {
                return ResourceManager.GetString("Uninstalling", resourceCulture);
            }
        }
        
        public static string UniversalCrtUpdateRequired {
            get {
                return ResourceManager.GetString("UniversalCrtUpdateRequired", resourceCulture);
            }
        }
    }
}
