// Stand-in for the IListExtensions helper TopTownsPopup uses: an in-place shuffle.
using System.Collections.Generic;

namespace GameLib.Alg
{
    public static class IListExtensions
    {
        // Fisher-Yates shuffle in place with UnityEngine.Random; returns the same list.
        public static IList<T> Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
            return list;
        }
    }
}
