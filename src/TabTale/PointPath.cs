/*
 * Ordered list of transforms treated as a path: they are sorted by name at construction, and Init
 * stores each point's cumulative world-space distance from the first plus the total length.
 * Indexing and enumeration read live world positions, but marks and length are not refreshed if
 * the transforms move.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale
{
	public class PointPath : IPointPath
	{
		protected float[] _marks;
		protected float _length = 0;
        private IEnumerable<Transform> _transforms;
		protected Transform[] _sortedPath;
		
		protected PointPath (IEnumerable<Transform> transforms)
		{
            _transforms = transforms;
            // Default string order, so Waypoint10 sorts before Waypoint2.
            _sortedPath = _transforms.OrderBy(t => t.name).ToArray();
			Init ();
		}
		
        /// <summary>
        /// Needs at least one transform, since _marks[0] is written unconditionally. Example:
        /// points (0,0,0), (3,0,0), (3,4,0) give marks 0, 3, 7 and length 7.
        /// </summary>
        private void Init()
        {
            _length = 0;
			_marks = new float[_sortedPath.Length];
            _marks[0] = 0;
            float prevMark = 0;

            for(int i = 1; i < _marks.Length; i++)
			{
				float distance = (_sortedPath[i].position - _sortedPath[i-1].position).magnitude;
				_marks[i] = distance + prevMark;
				prevMark = _marks[i];
				
				_length += distance;
			}
        }

        #region IEnumerable implementation

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
        {
            return _sortedPath.Select(t => t.position).GetEnumerator();
        }

        public IEnumerator<Vector3> GetEnumerator ()
        {
            return _sortedPath.Select(t => t.position).GetEnumerator();
        }

        #endregion
        #region IPointPath implementation

        public Vector3 this [int index] 
        {
            get 
            {
                return _sortedPath [index].position;
            }
        }

        public int NumPoints 
        { 
            get 
            {
                return _sortedPath.Length;
            }
        }

        public float Length 
        { 
            get 
            {
                return _length;
            }
        }

        #endregion

	}
}
