/*
 * Builds a smooth path through a set of transforms and samples it by distance. The base PointPath
 * sorts the transforms and computes cumulative distance marks; the constructor wraps them in Node
 * entries, padded with a duplicate at each end so every segment has a neighbor on both sides. Get
 * clamps a distance to the path, finds the segment holding it, eases the local parameter, and
 * blends positions with a cubic Hermite curve and orientations with squad. Create is the only way
 * to build one.
 */
using UnityEngine;

namespace TabTale.CameraControl
{
    public class HermiteInterpolator : PointPath, IPathInterpolator {

        private HermiteInterpolator (Transform[] transforms, OrientationMode orientationMode) : base(transforms)
        {
            _orientationMode = orientationMode;
            // One node per mark plus one padding node at each end; node i+1 carries mark i.
            _nodes = new Node[_marks.Length + 2];
            _nodes[0] = new Node(_sortedPath[0], _marks[0]);
            
            // In Node mode, and whenever there are fewer than two points, each node takes its
            // transform's localRotation.
            if (_orientationMode == OrientationMode.Node || _sortedPath.Length < 2)
            {
                _nodes[0] = new Node(_sortedPath[0], _marks[0]);

                for (int i = 0; i < _marks.Length; i++) {
                    _nodes[i + 1] = new Node(_sortedPath[i], _marks[i]);
                }
                
                _nodes[_nodes.Length - 1] = new Node(_sortedPath[_sortedPath.Length - 1], _marks[_marks.Length - 1]);
            }
            else
            {
                // Tangent mode: each node faces its next point, using the current point's up
                // vector, and the last two nodes reuse the final segment's orientation.
                Quaternion orientation = Quaternion.LookRotation(_sortedPath[1].position - _sortedPath[0].position, _sortedPath[0].up);
                _nodes[0] = new Node(_sortedPath[0], orientation, _marks[0]);
                
                for (int i = 0; i < _marks.Length - 1; i++) 
                {
                    orientation = Quaternion.LookRotation(_sortedPath[i+1].position - _sortedPath[i].position, _sortedPath[i].up);

                    _nodes[i + 1] = new Node(_sortedPath[i], orientation, _marks[i]);
                }

                _nodes[_nodes.Length - 2] = new Node(_sortedPath[_sortedPath.Length - 1], orientation, _marks[_marks.Length - 1]);
                
                _nodes[_nodes.Length - 1] = new Node(_sortedPath[_sortedPath.Length - 1], orientation, _marks[_marks.Length - 1]);
            }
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
        /// Takes a distance along the path, not a normalized value; values below 0 or above the
        /// length are clamped and reported as OutOfPath. Example with marks 0, 3, 5: node marks are
        /// 0, 0, 3, 5, 5, t = 4 stops the search at node 3, so the segment runs from node 2 to node
        /// 3 with local parameter (4 - 3) / (5 - 3) = 0.5.
        /// </summary>
        public PathStatus Get(float t, out Vector3 position, out Quaternion orientation)
        {
            float mark = t;
			
            PathStatus pathStatus = PathStatus.OnPath;
			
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

            int markIndex = 1;
            // Finds the first real node whose mark lies past the distance; the first real mark is
            // 0, so the loop always passes index 1 and prevMarkIndex below is never negative.
            for (; markIndex < _nodes.Length - 1; markIndex++)
            {
                if (_nodes[markIndex].Mark > mark)
                    break;
            }

            // No mark lies beyond the distance, as at the very end of the path, so the last real
            // node is returned as is.
            if (markIndex > _nodes.Length - 2)
            {
                position = _nodes [_nodes.Length - 2].Position;
                orientation = _nodes [_nodes.Length - 2].Orientation;
                return pathStatus;
            }

            int prevMarkIndex = markIndex - 2;
            int nextMarkIndex = markIndex - 1;
            int nextToTMarkIndex = markIndex;
            int nextToNextMarkIndex = markIndex + 1;
            

            Vector3 p0 = _nodes [prevMarkIndex].Position;
            Vector3 p1 = _nodes [nextMarkIndex].Position;
            Vector3 p2 = _nodes [nextToTMarkIndex].Position;
            Vector3 p3 = _nodes [nextToNextMarkIndex].Position;

            float markCur = _nodes [nextMarkIndex].Mark;
            float markNext = _nodes [nextToTMarkIndex].Mark;

            Node curNode = _nodes [nextMarkIndex];
            // markCur is at most mark and markNext is above it, so the divisor is positive even
            // where points coincide; the result in [0, 1) is then remapped by the segment's start
            // node Ease, (0, 1) by default.
            float curT0 = (mark - markCur) / (markNext - markCur);
            curT0 = MathUtils.Ease(curT0, curNode.Ease.x, curNode.Ease.y);

            position = Interpolate(p0, p1, p2, p3, curT0);
			         
            Quaternion r0 = _nodes [prevMarkIndex].Orientation;
            Quaternion r1 = _nodes [nextMarkIndex].Orientation;
            Quaternion r2 = _nodes [nextToTMarkIndex].Orientation;
            Quaternion r3 = _nodes [nextToNextMarkIndex].Orientation;

            orientation = GetSquad(r0, r1, r2, r3, curT0);

            return pathStatus;
        }
        #endregion

        public static HermiteInterpolator Create(Transform[] transforms, OrientationMode orientationMode = OrientationMode.Node)
        {
            return new HermiteInterpolator(transforms, orientationMode);
        }

        #region private methods

        /// <summary>
        /// Cubic Hermite blend from p1 to p2, with each tangent taken as tension times the span
        /// between that end's neighbors; with tension 0.5 this is a Catmull-Rom step. At t = 0 it
        /// returns p1, at t = 1 it returns p2.
        /// </summary>
        private Vector3 Interpolate(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float tSqr = t * t;
            float tCube = tSqr * t;
            Vector3 m0 = _tension * (p2 - p0);
            Vector3 m1 = _tension * (p3 - p1);
            float a0 = 2 * tCube - 3 * tSqr + 1;
            float a1 = -2 * tCube + 3 * tSqr;
            float a2 = tCube - 2 * tSqr + t;
            float a3 = tCube - tSqr;
            return a0 * p1 + a1 * p2 + a2 * m0 + a3 * m1;
        }

        /// <summary>
        /// Builds intermediate quaternions for r1 and r2 from their neighbors and lets MathUtils
        /// blend r1 to r2 with them, matching the four-node window of the position curve.
        /// </summary>
        private Quaternion GetSquad(Quaternion r0, Quaternion r1, Quaternion r2, Quaternion r3, float t)
        {
            Quaternion i0 = MathUtils.GetSquadIntermediate(r0, r1, r2);
            Quaternion i1 = MathUtils.GetSquadIntermediate(r1, r2, r3);
            return MathUtils.GetQuatSquad(t, r1, r2, i0, i1);
        }

        #endregion


        #region node

        /// <summary>
        /// Path point wrapper: position is read live from the transform's localPosition, while
        /// orientation and ease are fixed when the node is built.
        /// </summary>
        private class Node
        {
            private static Vector2 s_defaultEase = new Vector2(0f, 1f);
            private Transform _transform;
            private float _mark;
            private Vector2 _ease;
            private Quaternion _orientation = Quaternion.identity;
            
            public Node(Transform transform, float mark) : this(transform, mark, s_defaultEase) { }

            public Node(Transform transform, float mark, Vector2 ease) : this(transform, transform.localRotation, mark, ease) { }

            public Node(Transform transform, Quaternion orientation, float mark, Vector2 ease)
            {
                _mark = mark;
                _transform = transform;
                _ease = ease;
                _orientation = orientation;
            }
            public Node(Transform transform, Quaternion orientation, float mark) : this(transform, orientation, mark, s_defaultEase) { }

            public Vector3 Position { get {return _transform.localPosition;} }
            public Quaternion Orientation { get {return _orientation;} }
            public float Mark { get {return _mark;} }
            public Vector2 Ease { get { return _ease;} }
            public Vector3 EulerAngles { get {return _orientation.eulerAngles;} }

            public override string ToString ()
            {
                return string.Format ("[Node: Position={0}, Orientation={1}, Mark={2}, Ease={3}, EulerAngles={4}]", Position, Orientation, Mark, Ease, EulerAngles);
            }
        }

        #endregion

        private Node[] _nodes = null;
		
		private OrientationMode _orientationMode = OrientationMode.Tangent;
		
		private float _tension = 0.5f;
	}	
}
