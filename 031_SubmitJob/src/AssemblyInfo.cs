using System.Runtime.CompilerServices;

// The tests submit jobs through the window's view model.
[assembly: InternalsVisibleTo("Print3d.Tests")]
