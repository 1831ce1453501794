using System.Resources;
using System.Runtime.CompilerServices;
using Bootstrapper;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// The WiX Burn engine (mbahost) creates the bootstrapper application named here.
[assembly: BootstrapperApplication(typeof(BootstrapperApp))]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: InternalsVisibleTo("Print3d.Tests")]
