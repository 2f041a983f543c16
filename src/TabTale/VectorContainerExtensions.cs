/*
 * Returns the arithmetic mean of a sequence of points, enumerating it once: (0,0,0) and (2,4,0)
 * average to (1,2,0). An empty sequence divides zero by zero and yields NaN components.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
    #region Class: VectorContainerExtensions

    public static class VectorContainerExtensions
    {
        public static UnityEngine.Vector3 Center(this IEnumerable<Vector3> _this)
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            foreach (var point in _this)
            {
                sum += point;
                count++;
            }
            return sum / count;
        }
    }

    #endregion

}
