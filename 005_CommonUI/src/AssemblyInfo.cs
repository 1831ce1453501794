using System.Runtime.CompilerServices;

// Print3dManager (022+023) uses the user-driver client built here.
[assembly: InternalsVisibleTo("Print3dManager")]
