using System;
using System.IO;

namespace PelviMex.Utility
{
	public class UtilityProvider : IUtilityProvider
	{
		/// <summary>
		/// Separate locks mean a file copy and a directory copy can still run at the same time.
		/// </summary>
		private static readonly object LockObjectForCopyFileThreadSafe = new object();
		private static readonly object LockObjectForCopyDirectoryThreadSafe = new object();

		///**** This function copies a file from one location to another in a thread safe way.  Other threads will block and wait for the copy to complete.
		public void CopyFileThreadSafe(string sourceFileName, string destFileName, bool overwrite)
		{
			lock (LockObjectForCopyFileThreadSafe) {
				File.Copy(sourceFileName, destFileName, overwrite);
			}
		}

		//In the interest of making this function thread safe, using the lock and performing an "atomic" copy of an entire directory
		//Otherwise multiple differnet threads would be writing to the same location at the same time.
		public void CopyDirectoryThreadSafe(string sourceDirName, string destDirName, bool overwrite)
		{
			// The lock is reentrant, so the recursive calls for subdirectories take it again on
			// the same thread without blocking.
			lock (LockObjectForCopyDirectoryThreadSafe) {
				var dir = new DirectoryInfo(sourceDirName);

				if (!Directory.Exists(destDirName)) {
					Directory.CreateDirectory(destDirName);
				}

				// A file copy failure stops the rest of the copy partway, leaving earlier files in
				// place.
				foreach (var file in dir.GetFiles()) {
					string temppath = Path.Combine(destDirName, file.Name);
					file.CopyTo(temppath, overwrite);
				}

				foreach (var subdir in dir.GetDirectories()) {
					string temppath = Path.Combine(destDirName, subdir.Name);
					CopyDirectoryThreadSafe(subdir.FullName, temppath, overwrite);
				}
			}
		}
	}
}
