using System;
using System.Security.Principal;
using System.Security.AccessControl;
using PelviMex.Loader;

namespace meldanix.Core.Utilities

{
    /// <summary>
    /// This interface is used to provide decoupling from the PC-Doctor object model.
    /// It allows ProgramDataAccessHelper to be used in non-PC-Doctor code.
    /// </summary>
    /// <remarks>
    /// 
    /// By design, this interface contains methods that only deal with simple data types.
    /// 
    /// This interface should not be used if PC-Doctor is present as there are better interfaces via
    /// IConfig, etc. 
    /// 
    /// </remarks>
    public interface IProgramDataAccessHelperDependencyProvider
    {
  
        /// <summary>
        /// Resolves a special folder path so the helper does not call Environment directly.
        /// </summary>
        string GetEnvironmentFolderPath(Environment.SpecialFolder folder);

        /// <summary>
        /// Settable, so the cache location can be replaced rather than derived.
        /// </summary>
        string CachePath { get; set; }

        /// <summary>
        /// Callers check existence before calling CreateDirectory, so both steps go through this
        /// provider.
        /// </summary>
        bool DoesDirectoryExist(string path);

        void CreateDirectory(string path);

    }
}
