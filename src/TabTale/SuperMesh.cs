/*
 * Splits one large set of vertices, colors and triangles into child SubMesh objects, each covering
 * a contiguous vertex index range. Create validates the arrays and builds the object. Init walks
 * the triangles in order and groups consecutive ones until their index span reaches the limit, and
 * CreateSubMesh copies that slice and rebases its indices. The remaining members read and write
 * whole-mesh data across the children by each child's IndexRange. A separate current-vertex array
 * tracks per-vertex edits.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

namespace TabTale
{

	/*
	 * SuperMesh is a container for multiple submeshes, allowing your game to exceed the 65000 vertex limits of Unity meshes.
	 * It emulates a single mesh, and the sole public API to deal with it is the vertex and color arrays.
	 * 
	 * To create a SuperMesh, call the static method SuperMesh.Create ("my super mesh", layer, OPTIONAL_MATERIAL, vertexArray, colorArray, triangleArray).
	 * All triangles must maintain the counterclockwise vertex ordering (i.e. always 0-->1-->2-->0, not 0-->2-->1-->0), otherwise, some faces will be flipped,
	 * cause improper lighting and possibly even holes.
	 * After a SuperMesh is instantiated (e.g. via Instantiate or AddComponent), you will be able to access its component meshes via the SubMeshes property.
	 */
	public class SuperMesh : MonoBehaviour
	{
		/// <summary>
		/// A group stops growing once its max-min index span reaches this value, but the triangle
		/// that crossed it stays in the group.
		/// </summary>
		const int VerticesPerMesh = 64000;

		IList<SubMesh> _subMeshes;
        /// <summary>
        /// Lazily cached. After Create this holds the list built by Init; an instance made any
        /// other way finds its child SubMesh components on first access.
        /// </summary>
        public IEnumerable<SubMesh> SubMeshes {
			get {
				if(_subMeshes == null)
					_subMeshes = GetComponentsInChildren<SubMesh>();
				return _subMeshes;
			}
		}

		Vector3[] originalVertexList;
		Vector3[] currentVertexList;
		Color32[] vertexColorList;
		int[] triangleIndexList;
		Material superMeshMaterial;

		public static SuperMesh Create(string name, int layer, Material material, Vector3[] vertices, Color32[] colors, int[] triangles)
		{
			// A color count that differs from the vertex count aborts with null. A triangle array
			// whose length is not divisible by three only logs a warning, and creation continues.
			if(colors.Length != vertices.Length)
			{
				CoreLogger.LogWarning(string.Format ("creation of SuperMesh {0} failed - vertices and colors array mismatch!", name));
				return null;
			}

			if(triangles.Length % 3 != 0)
			{
				CoreLogger.LogWarning(string.Format ("creation of SuperMesh {0} failed - malformed triangle array", name));
			}

			GameObject go = new GameObject(name);
			go.layer = layer;
			SuperMesh sm = go.AddComponent<SuperMesh>();
			sm.superMeshMaterial = material;

			if(sm.Init(vertices, colors, triangles))
			{
				return sm;
			}
			GameObject.DestroyObject(sm);
			return null;
		}

		bool Init(Vector3[] vertices, Color32[] colors, int[] triangles)
		{
			// Replaces any cached child lookup with the list filled below.
			_subMeshes = new List<SubMesh>();

			originalVertexList = vertices;
			vertexColorList = colors;
			triangleIndexList = triangles;

			// A separate copy, so SetVertex edits never change the values GetOriginalVertex
			// returns.
			currentVertexList = new Vector3[vertices.Length];
			Array.Copy (originalVertexList, currentVertexList, originalVertexList.Length);

			int numTriangles = triangleIndexList.Length / 3;

			// currTriangle advances only inside the inner loop. For example, a triangle spanning
			// 0..63990 followed by one using 64500 closes the group after the second, covering
			// 64501 vertices. Grouping relies on nearby triangles using nearby indices, and the
			// ranges of neighbouring groups can overlap.
			for (int currTriangle=0; currTriangle<numTriangles;) {

				int fromTriangle = currTriangle;
				// Min and max start at the group's first index, so the span begins at zero.
				int minIndex = triangleIndexList[currTriangle*3], maxIndex = triangleIndexList[currTriangle*3];
				for (; (maxIndex - minIndex < VerticesPerMesh && currTriangle < numTriangles); currTriangle++) {
					for (int i=0; i<3; i++) {
						int index = triangleIndexList[currTriangle*3 + i];
						if (index > maxIndex)
							maxIndex = index;
						else if (index < minIndex)
							minIndex = index;
					}
				}

				// currTriangle now points one past the group, so the last included triangle is one
				// back.
				int toTriangle = currTriangle - 1;
				SubMesh subMesh = CreateSubMesh(fromTriangle, toTriangle, minIndex, maxIndex);

				// A group that failed to build is logged and left out, so its triangles are not
				// rendered.
				if(subMesh != null)
					_subMeshes.Add(subMesh);
			}

			CoreLogger.LogDebug(string.Format("SuperMesh {0} generated {1} sub meshes with a total of {2} vertices and {3} triangles", name, _subMeshes.Count, originalVertexList.Length, triangleIndexList.Length/3));
			return true;
		}

		SubMesh CreateSubMesh(int fromTriangle, int toTriangle, int minIndex, int maxIndex)
		{
			// The range is inclusive: indices 100..199 give 100 vertices, and every vertex in the
			// span is copied even if no triangle uses it.
			int numVertices = maxIndex - minIndex + 1;
			int numTriangles = toTriangle - fromTriangle + 1;

			GameObject subMeshGo = new GameObject(string.Format("SubMesh_{0}-{1}", fromTriangle, toTriangle));
			subMeshGo.transform.SetParent (transform, false);
			subMeshGo.layer = gameObject.layer;
			SubMesh subMesh = subMeshGo.AddComponent<SubMesh>();

			Vector3[] vertices = new Vector3[numVertices];
			Color32[] colors = new Color32[numVertices];

			for(int i=0; i<vertices.Length; i++)
			{
				vertices[i] = originalVertexList[minIndex + i];
				colors[i] = vertexColorList[minIndex + i];
			}

			int[] triangles = new int[numTriangles*3];

			for(int i=0; i<numTriangles; i++)
			{
				for(int j=0; j<3; j++)
				{
					int originalTriangleVertex = triangleIndexList[i*3 + j + fromTriangle*3];
					// Rebases each index to the slice. An index outside the slice is written as 0.
					int newTriangleVertex = originalTriangleVertex - minIndex;

					if(newTriangleVertex < 0 || newTriangleVertex >= vertices.Length) {
						triangles[i*3 + j] = 0;
					}
					else
						triangles[i*3 + j] = newTriangleVertex;
				}
			}

			Mesh m = new Mesh();
			// Mesh assignment can throw. The error is logged and null returned, so Init skips this
			// group.
			try {
				m.vertices = vertices;
				m.triangles = triangles;
				m.colors32 = colors;
			} catch(Exception e) {
				CoreLogger.LogError(string.Format("failure to generate submesh from triangles {0}-{1}, indices {2}-{3}:\n{4}\n{5}", fromTriangle, toTriangle, minIndex, maxIndex, e.Message, e.StackTrace));
				return null;
			}

			subMesh.SetSubMesh (m, fromTriangle, minIndex, superMeshMaterial);
			m.RecalculateBounds ();
			m.RecalculateNormals ();

			return subMesh;
		}

		public Color32[] SuperMeshColors
		{
			get {
				// Built fresh on each access by joining every child's colors in child order.
				return SubMeshes.SelectMany(m => m.Colors).ToArray();
			}
		}

		/// <summary>
		/// Each child gets the slice of the input at its IndexRange, so the array must use
		/// whole-mesh indexing and reach the end of every range. Returns false if any child rejects
		/// its slice, and the remaining children are still updated.
		/// </summary>
		public bool SetSuperMeshVertices(Vector3[] superMeshVertices)
		{
			bool passed = true;

			foreach(SubMesh m in SubMeshes)
			{
				Tuple<int, int> range = m.IndexRange;
				Vector3[] subMeshVerts = new Vector3[range.Item2 - range.Item1 + 1];
				Array.Copy(superMeshVertices, range.Item1, subMeshVerts, 0, subMeshVerts.Length);
				if(!m.SetVertices(subMeshVerts))
				{
					passed = false;
				}
			}
			return passed;
		}

		/// <summary>
		/// Same slicing as SetSuperMeshVertices, applied to colors.
		/// </summary>
		public bool SetSuperMeshColors(Color32[] superMeshColors)
		{
			bool passed = true;

			foreach(SubMesh m in SubMeshes)
			{
				Tuple<int, int> range = m.IndexRange;
				Color32[] subMeshColors = new Color32[range.Item2 - range.Item1 + 1];
				Array.Copy(superMeshColors, range.Item1, subMeshColors, 0, subMeshColors.Length);
				if(!m.SetColors(subMeshColors))
				{
					passed = false;
				}
			}
			return passed;
		}

		public Vector3[] SuperMeshVertices
		{
			get {
				return SubMeshes.SelectMany (m => m.Vertices).ToArray ();
			}
		}

		public Vector3[] SuperMeshNormals
		{
			get {
				return SubMeshes.SelectMany (m => m.Normals).ToArray ();
			}
		}

		/// <summary>
		/// Always updates the current array. Only with forceRefresh is the whole-mesh index also
		/// passed to every child.
		/// </summary>
		public void SetVertex(int superMeshIndex, Vector3 v, bool forceRefresh = false)
		{
			currentVertexList [superMeshIndex] = v;
			if (forceRefresh) {
				foreach (SubMesh m in SubMeshes) {
					m.SetVertex (superMeshIndex, v);
				}
			}
		}

		public void OptimizeMesh()
		{
			foreach(SubMesh m in SubMeshes)
			{
				m.Optimize();
			}
		}

		public Vector3 GetOriginalVertex(int i)
		{
			return originalVertexList[i];
		}

		/// <summary>
		/// Indexes the whole-mesh array, not a child's local slice, and reflects SetVertex edits.
		/// </summary>
		public Vector3 GetVertex(int i)
		{
			return currentVertexList [i];
		}

		public int NumVertices
		{
			get
			{
				// Counts the whole-mesh vertices, not the sum of the child meshes, whose ranges
				// may overlap.
				return currentVertexList.Length;
			}
		}

	}

}
