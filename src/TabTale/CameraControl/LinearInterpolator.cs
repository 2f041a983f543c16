/*
 * Samples a polyline through the sorted transforms of PointPath by distance, returning a point on
 * the straight segment and a rotation that turns forward onto the segment direction.
 */
using UnityEngine;

namespace TabTale.CameraControl
{
    public class LinearInterpolator : PointPath, IPathInterpolator
    {
        private LinearInterpolator (Transform[] transforms) : base(transforms)
        {   

        }

        #region IPathInterpolator implementation

        public PathStatus GetNormalized(float t, out Vector3 position, out Quaternion orientation)
        {
            return Get (t * _length, out position, out orientation);
        }
        public PathStatus GetNormalized(float t, out Vector3 position)
        {
            Quaternion orientation;
            return Get (t * _length, out position, out orientation);
        }

        /// <summary>
        /// Example with marks 0, 4, 10: t = 6 first finds a larger mark at index 2, so the point
        /// lies 6 - 4 = 2 units from point 1 toward point 2; t at or past the length falls back to
        /// the last segment.
        /// </summary>
        public PathStatus Get(float t, out Vector3 position, out Quaternion orientation)
        {
			var pathStatus = PathStatus.OnPath;
			
			float mark = t;
			if (t < 0) 
			{
				pathStatus = PathStatus.OutOfPath;
				mark = 0;
			}
			else if (t > _length)
			{
				pathStatus = PathStatus.OutOfPath;
				mark = _length;
			}
			
			int markIndex = 0;
			
			for(; markIndex < _marks.Length; markIndex++)
			{
				if (_marks[markIndex] > mark)
					break;
			}
			
			if (markIndex == _marks.Length) {
				markIndex--;
			}
			
            // With a single point both indices are 0, the direction is zero and the position stays
            // on that point.
            int prevMarkIndex = Mathf.Max(markIndex - 1, 0);
            int nextMarkIndex = markIndex;
            
            float nodeDistance = mark - _marks[prevMarkIndex];
            
            Vector3 prev = _sortedPath[prevMarkIndex].localPosition;
            Vector3 next = _sortedPath[nextMarkIndex].localPosition;
            
            Vector3 direction = next - prev;
            Vector3 normDir = direction.normalized;
            
            position = nodeDistance * normDir + prev;

            orientation = Quaternion.FromToRotation(Vector3.forward, normDir);
			
			return pathStatus;
        }
		
        #endregion
		
        public static LinearInterpolator Create(Transform[] transforms)
        {
            return new LinearInterpolator(transforms);
        }

    }
}
