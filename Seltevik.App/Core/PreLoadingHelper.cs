using System.Reflection;

namespace Seltevik.App.Core
{
    public static class PreLoadingHelper
    {
        /// <summary>
        /// Returns concrete classes assignable to T, including T itself if T is one.
        /// </summary>
        public static IEnumerable<Type> GetTypesWithInterface<T>(Assembly assembly)
        {
            return assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
        }
    }
}
