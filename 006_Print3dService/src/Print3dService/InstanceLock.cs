namespace Print3dService
{
	using System.Globalization;
	using System.IO;
	using System.Text;

	/// <summary>
	/// The lock file that keeps a tool to one instance: held open exclusively, with the process id in it, and deleted when closed.
	/// </summary>
	public static class InstanceLock
	{
		/// <summary>
		/// Takes the lock at <paramref name="path"/>; <c>null</c> when another instance holds it.
		/// </summary>
		public static FileStream TryAcquire(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			FileStream instanceLock;
			try
			{
				instanceLock = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.DeleteOnClose);
			}
			catch (IOException)
			{
				return null;
			}
			instanceLock.SetLength(0);
			var processId = Encoding.ASCII.GetBytes(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
			instanceLock.Write(processId, 0, processId.Length);
			instanceLock.Flush();
			return instanceLock;
		}
	}
}
