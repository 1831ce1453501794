using System.Reflection;

// Help > About shows the product and copyright of Manager.exe (MainWindow.ShowAbout).
[assembly: AssemblyProduct("Build Processor System")]
[assembly: AssemblyCopyright("Copyright © Nordeno")]
