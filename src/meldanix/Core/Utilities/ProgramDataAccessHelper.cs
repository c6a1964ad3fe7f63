/*
 * Resolves the cache directory path once and tries to make sure the directory exists. The path
 * joins the common application data folder, a fixed subfolder, the BuildID system property and
 * "cache". It is stored in the dependency provider, whose setter accepts a value only while none
 * is held, so later reads return the same path. Folder lookup and directory checks go through the
 * replaceable DependencyProvider field.
 */
using System;
using System.IO;
using PelviMex;

namespace meldanix.Core.Utilities
{
	public static class ProgramDataAccessHelper
	{
	    private static readonly ILog Log = PelviMex.Core.Instance.GetLogger(typeof (ProgramDataAccessHelper));
	    /// <summary>
	    /// Internal and writable, so code in this assembly can swap in another provider before the
	    /// first read.
	    /// </summary>
	    internal static IProgramDataAccessHelperDependencyProvider DependencyProvider = new DefaultProgramDataAccessHelperDependencyProvider();

        private class DefaultProgramDataAccessHelperDependencyProvider: IProgramDataAccessHelperDependencyProvider
        {
            private string _cachePath;

            string IProgramDataAccessHelperDependencyProvider.CachePath
            {
                get
                {
                    return _cachePath;
                }
                set
                {
                    // Set-once: an assignment after a non-empty path has been stored is ignored.
                    if (string.IsNullOrEmpty(_cachePath))
                    {
                        _cachePath = value;
                    }
                }
            }

            public string GetEnvironmentFolderPath(Environment.SpecialFolder folder)
            {
                return Environment.GetFolderPath(folder);
            }

            public bool DoesDirectoryExist(string path)
            {
                return Directory.Exists(path);
            }

            public void CreateDirectory(string path)
            {
                Directory.CreateDirectory(path);
            }
        }

	    private static readonly object LockObject = new object();
		public static string CachePath
		{
			get
			{
				// A fast path without the lock; the second check inside the lock keeps two first
				// readers from building the path twice.
				if (!string.IsNullOrEmpty(DependencyProvider.CachePath))
				{
					return DependencyProvider.CachePath;
				}

				lock (LockObject)
				{
                    if (!string.IsNullOrEmpty(DependencyProvider.CachePath))
					{
						return DependencyProvider.CachePath;
					}
                    
                    // BuildID becomes one folder level, so each build id has its own cache
                    // directory.
                    var buildId = PelviMex.Core.Instance.SystemInformation.GetProperty("BuildID", null, false);

					var folder = DependencyProvider.GetEnvironmentFolderPath(Environment.SpecialFolder.CommonApplicationData);
					folder = Path.Combine(folder, "PCDr");
					folder = Path.Combine(folder, buildId);
					folder = Path.Combine(folder, "cache");

					// Stored before the existence check, so the path is returned and kept even if
					// creating the directory fails.
					DependencyProvider.CachePath = folder;
                    if (DependencyProvider.DoesDirectoryExist(DependencyProvider.CachePath)) return DependencyProvider.CachePath;
				    try
				    {
				        DependencyProvider.CreateDirectory(DependencyProvider.CachePath);
				    }
				    catch (Exception e)
				    {
                        // Creation errors are logged and swallowed; callers still receive the
                        // path.
                        Log.Error("couldn't create cache directoy.\n " + e);

				    }

				    return DependencyProvider.CachePath;
				}
			}
		}
	}
}
