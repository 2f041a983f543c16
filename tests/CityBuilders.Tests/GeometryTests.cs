/*
 * Checks geometry and path helpers on their own: the Cylinder's point classification, linear and
 * Hermite paths over waypoint transforms made by Waypoints, and SuperMesh construction from
 * vertex, colour and index arrays. Inputs are built directly in each test, and the result values
 * are asserted.
 */
using TabTale;
using TabTale.CameraControl;
using TabTale.Geometry;
using UnityEngine;
using Xunit;

namespace CityBuilders.Tests
{
	public class GeometryTests : TestGame
	{
		[Fact]
		public void CylinderClassifiesPointsAlongAndAroundItsAxis()
		{
			Cylinder cylinder = new Cylinder { Axis = new Line { origin = Vector3.zero, direction = Vector3.up }, Length = 2f, Radius = 1f };
			// The axis runs up 2 from the origin with radius 1. y -1.5 is Before; y 0.5 at
			// distance 0.5 is Within; distance 3 is Near; and y 2, the far end, already counts as
			// After.
			Assert.Equal(Cylinder.Relation.Before, cylinder.GetRelation(new Vector3(0f, -1.5f, 0f)));
			Assert.Equal(Cylinder.Relation.Within, cylinder.GetRelation(new Vector3(0.5f, 0.5f, 0f)));
			Assert.Equal(Cylinder.Relation.Near, cylinder.GetRelation(new Vector3(3f, 0.5f, 0f)));
			Assert.Equal(Cylinder.Relation.After, cylinder.GetRelation(new Vector3(0f, 2f, 0f)));
			Assert.Equal(2, Cylinder.Relation.Within.ToInt());
			// y 1 and distance 0.99 lie inside both the length and the radius.
			Assert.True(cylinder.Within(new Vector3(0f, 1f, 0.99f)));
		}

		private static Transform[] Waypoints(params Vector3[] points)
		{
			Transform[] result = new Transform[points.Length];
			// Filled from the last index down, so objects are created in reverse of their names;
			// with no parent, each local position is also its world position.
			for (int i = points.Length - 1; i >= 0; i--)
			{
				result[i] = new GameObject("wp" + i).transform;
				result[i].localPosition = points[i];
			}
			return result;
		}

		[Fact]
		public void LinearInterpolatorWalksTheWaypointsInNameOrder()
		{
			Transform[] points = Waypoints(Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 10f));
			// The points go in shuffled, yet the path runs wp0, wp1, wp2: 10 along x, then 10
			// along z, 20 in all. A quarter of 20 is 5, giving (5,0,0); 15 is 5 into the second
			// leg, giving (10,0,5) facing +z; 25 lies past the end.
			LinearInterpolator path = LinearInterpolator.Create(new[] { points[2], points[0], points[1] });
			Vector3 position;
			Quaternion orientation;
			Assert.Equal(20f, path.Length, 3);
			Assert.Equal(PathStatus.OnPath, path.GetNormalized(0.25f, out position, out orientation));
			Assert.Equal(new Vector3(5f, 0f, 0f), position);
			Assert.Equal(PathStatus.OnPath, path.Get(15f, out position, out orientation));
			Assert.Equal(new Vector3(10f, 0f, 5f), position);
			Assert.Equal(Vector3.forward, orientation * Vector3.forward);
			Assert.Equal(PathStatus.OutOfPath, path.Get(25f, out position, out orientation));
			// A single waypoint makes a path that reports that point's position.
			Assert.Equal(PathStatus.OnPath, LinearInterpolator.Create(new[] { points[1] }).Get(0f, out position, out orientation));
			Assert.Equal(points[1].position, position);
		}

		[Fact]
		public void HermiteInterpolatorPassesThroughEveryWaypointAndStaysOnTheEnds()
		{
			Transform[] points = Waypoints(Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 10f));
			HermiteInterpolator path = HermiteInterpolator.Create(points);
			Vector3 position;
			Quaternion orientation;
			path.Get(0f, out position, out orientation);
			Assert.Equal(Vector3.zero, position);
			// Out-of-range distances report OutOfPath but clamp to the ends: -5 gives the start,
			// and normalized 1.5 gives the last point.
			Assert.Equal(PathStatus.OutOfPath, path.Get(-5f, out position, out orientation));
			Assert.Equal(Vector3.zero, position);
			path.Get(10f, out position, out orientation);
			Assert.Equal(new Vector3(10f, 0f, 0f), position);
			Assert.Equal(PathStatus.OutOfPath, path.GetNormalized(1.5f, out position));
			Assert.Equal(new Vector3(10f, 0f, 10f), position);
			path.Get(5f, out position, out orientation);
			// Halfway along the first leg the curve swings to negative z, away from the later turn
			// toward +z.
			Assert.True(position.x > 4f && position.x < 6f && position.z < 0f, position.ToString());
		}

		[Fact]
		public void SuperMeshTakesItsVerticesAndColoursAndRefusesAMismatch()
		{
			Vector3[] vertices = { Vector3.zero, Vector3.right, Vector3.up, Vector3.one };
			Color32[] colors = { new Color32(1, 2, 3, 255), new Color32(4, 5, 6, 255), new Color32(7, 8, 9, 255), new Color32(10, 11, 12, 255) };
			// Four vertices and two triangles give one submesh whose vertex and colour arrays
			// equal the input.
			SuperMesh mesh = SuperMesh.Create("Ground", 0, new Material(Shader.Find("Standard")), vertices, colors, new[] { 0, 1, 2, 1, 3, 2 });
			Assert.Single(mesh.SubMeshes);
			Assert.Equal(vertices, mesh.SuperMeshVertices);
			Assert.Equal(colors, mesh.SuperMeshColors);

			// One colour for four vertices makes Create return null instead of a mesh.
			Assert.Null(SuperMesh.Create("Bad", 0, null, vertices, new Color32[1], new int[0]));
		}
	}
}
