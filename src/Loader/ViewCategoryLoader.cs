/*
 * Finds public types marked with ViewCategoryAttribute in a loaded assembly and hands each to the
 * add-on loader to create its instance; a failure for one type is logged and the rest continue.
 */
using System;

namespace PelviMex.Loader
{
    internal class ViewCategoryLoader
    {
        public static ViewCategoryLoader Instance = new ViewCategoryLoader();
        private static readonly ILog Log = Core.Instance.GetLogger(typeof(ViewCategoryLoader));

        public void LoadMetadataFromAssembly(AssemblyLoader.AssemblyInfo assemblyInfo)
        {
            Type[] exportedTypes = assemblyInfo.Assembly.GetExportedTypes();
            foreach (Type type in exportedTypes)
            {
                try
                {
                    // With inherit: false, only an attribute declared on the type itself counts,
                    // not one inherited from a base class.
                    if(type.GetCustomAttributes(typeof(ViewCategoryAttribute), inherit: false).Length == 0)
                        continue;

                    IGoal viewCategory;
                    AddOnLoader.Instance.GoalInstanceFromType(type, out viewCategory, true);
                }
                catch (Exception ex)
                {
                    Log.Error("View category could not be loaded: " + type.AssemblyQualifiedName + "\n" + ex);
                }
            }
        }
    }
}
