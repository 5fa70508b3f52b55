// Stand-in for the UniExtensions helper library: List<T>.GetRandom().
using System.Collections.Generic;

namespace UniExtensions
{
    public static class ListExtensions
    {
        /// <summary>A random element, or the default (null) for an empty list.</summary>
        public static T GetRandom<T>(this List<T> list)
        {
            return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
