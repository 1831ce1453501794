using System.Runtime.CompilerServices;

// The tests drive the monitor's job lists under Mono.
[assembly: InternalsVisibleTo("Print3d.Tests")]
