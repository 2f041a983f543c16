/*
 * Shared path contracts. IPointPath is an indexable, enumerable list of points with a length.
 * IPathInterpolator adds sampling at a parameter t, giving a position, an optional orientation and
 * a PathStatus.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
	public interface IPointPath : IEnumerable<Vector3>
	{
		Vector3 this[int index] { get; }
		int NumPoints { get; }
		float Length { get; }
	}
}

namespace TabTale.CameraControl
{
	public enum PathStatus { OnPath, OutOfPath }

	public enum OrientationMode { Node, Tangent }

	public enum PathInterpolation { Linear, CubicHermite }

	public interface IPathInterpolator : IPointPath
	{
		PathStatus GetNormalized(float t, out Vector3 position, out Quaternion orientation);
		PathStatus GetNormalized(float t, out Vector3 position);
		PathStatus Get(float t, out Vector3 position, out Quaternion orientation);
	}
}
