using System.Collections.Generic;
using System.Linq;

namespace TaskerCore.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Every combination of one element from each sequence, in sequence order. No sequences
        /// give one empty combination; an empty sequence gives none.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(this IEnumerable<IEnumerable<T>> sequences)
        {
            IEnumerable<IEnumerable<T>> combinations = new[] { Enumerable.Empty<T>() };
            foreach (IEnumerable<T> sequence in sequences)
            {
                combinations = combinations.SelectMany(combination => sequence, (combination, item) => combination.Append(item)).ToList();
            }
            return combinations;
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Returns a new array without the element at index; the original is left unchanged.
        /// </summary>
        public static T[] RemoveAt<T>(this T[] source, int index)
        {
            List<T> list = source.ToList();
            list.RemoveAt(index);
            return list.ToArray();
        }
    }
}
