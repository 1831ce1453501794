using System.Runtime.CompilerServices;

// The tests drive the notification listener.
[assembly: InternalsVisibleTo("Print3d.Tests")]
