using System.Runtime.CompilerServices;

// Print3dManager (022+023) builds as Manager.exe (ManagerControl starts "Manager.exe") and uses the user-driver client built here.
[assembly: InternalsVisibleTo("Manager")]
