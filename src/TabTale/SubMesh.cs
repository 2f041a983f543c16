/*
 * Holds one piece of a larger mesh in its own MeshFilter and MeshRenderer, and converts vertex
 * indices between the larger mesh's numbering and this piece's local numbering. SetSubMesh has to
 * be called first. It stores the starting triangle and starting vertex index, fills the inspector
 * fields with inclusive ranges, and assigns the mesh and material. The vertex accessors then take
 * indices in the larger mesh's numbering, subtract the starting index, and reject any index
 * outside this piece. Awake caches both components, so every member that reaches the mesh depends
 * on Awake having run.
 */
using System;
using UnityEngine;
using TabTale;

namespace TabTale
{
	/// <summary>
	/// Hold a sub-section of a mesh object.
	/// </summary>
	/// <remarks>
	/// Use only regular triangles i.e., no Triangle-Strips.
	/// Each SubMesh starts at its <i>own</i> index 0, i.e.,
	/// indices of SubMeshA will be 0, 1, 2, 3, ...; while
	/// indices of SubMeshB will be 5000, 5001, 5002, 5003 ...
	/// 
	/// <para>SubMesh gets the following values in its UnityEditor-Inspector debug:
	/// fromTriangle, toTriangle, fromIndex, toIndex</para>
    /// <para>For example, if SubMesh has the following values, its index range will be 100:199:</para>
    /// <para>fromTriangle = 50</para>
    /// <para>toTriangle = 83</para>
    /// <para>fromIndex = 100</para>
    /// <para>toIndex = 199</para>
	/// </remarks>
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class SubMesh : MonoBehaviour
	{
		/// <summary>
		/// Inspector copies of the ranges. Only SetSubMesh writes them, and both ends of each range
		/// are inclusive.
		/// </summary>
		[ReadOnly]
		public int fromTriangle;
		[ReadOnly]
		public int toTriangle;
		[ReadOnly]
		public int fromIndex;
		[ReadOnly]
		public int toIndex;
        
        /// <summary>
        /// Sentinel returned by GetVertex when a lookup fails. NaN never compares equal to
        /// anything, so callers must test it with float.IsNaN rather than ==.
        /// </summary>
        private static Vector3 s_errorVertex = new Vector3 (float.NaN, float.NaN, float.NaN);

		public int FromTriangle
		{
			get { return _fromTriangle; }
		}
		public Tuple<int, int> IndexRange
		{
			// Before SetSubMesh runs this is (-1, 0), because the private start index starts at -1
			// and toIndex at 0.
			get { return new Tuple<int, int>(_minIndex, toIndex); }
		}
		public Tuple<int, int> TriangleRange
		{
			get { return new Tuple<int, int>(_fromTriangle, toTriangle); }
		}

		public Mesh Mesh
		{
			get { return _meshFilter == null ? null : _meshFilter.sharedMesh; }
		}

        public bool SetSubMesh(Mesh subMesh, int fromTriangle, int minIndex, Material material)
        {
            _fromTriangle = fromTriangle;
            _minIndex = minIndex;

            this.fromTriangle = _fromTriangle;
            // For example, 102 triangle indices make 34 triangles, so a fromTriangle of 50 gives a
            // toTriangle of 83. With 100 vertices, a minIndex of 100 gives a toIndex of 199.
            toTriangle = fromTriangle + subMesh.triangles.Length / 3 - 1;

            fromIndex = minIndex;
            toIndex = minIndex + subMesh.vertices.Length - 1;

            // The range fields are already updated when this runs. If Awake has not run,
            // _meshFilter is null; that exception, like any other here, is logged and reported as
            // false.
            try
            {
                _meshFilter.sharedMesh = subMesh;
                _renderer.material = material;
            }
            catch (Exception e)
            {
                CoreLogger.LogError(string.Format("submesh {0}: failed to set mesh:\n{1}\n{2}", name, e.Message, e.StackTrace));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the mesh's colour array. The length check in SetColors compares the new array
        /// against the vertex count.
        /// </summary>
        public Color32[] Colors { get { return _meshFilter.sharedMesh.colors32; } }
        public bool SetColors(Color32[] colors)
        {
            // The colour array must have exactly one entry per vertex. Any other length is logged
            // and rejected before the mesh is touched.
            if (colors.Length != _meshFilter.sharedMesh.vertices.Length)
            {
                CoreLogger.LogError(string.Format("submesh {0}: failed to set colors array - " + 
                    "length of {1} differes from length of vertices which is {2}", 
                    name, colors.Length, _meshFilter.sharedMesh.vertices.Length));
                return false;
            }

            try
            {
                _meshFilter.sharedMesh.colors32 = colors;
            }
            catch
            {
                CoreLogger.LogError(string.Format("submesh {0}: failed to set colors array of length {1}", 
                    name, colors.Length));
                return false;
            }
            return true;
        }

        public Vector3[] Vertices { get { return _meshFilter.sharedMesh.vertices; } }
        public Vector3[] Normals { get { return _meshFilter.sharedMesh.normals; } }

		public bool SetVertices(Vector3[] vertices)
        {
            try
            {
                // Replaces the whole vertex array. The range fields and the start index from
                // SetSubMesh are not changed, even if the new array has a different length.
                _meshFilter.sharedMesh.vertices = vertices;
            }
            catch
            {
                CoreLogger.LogError(string.Format("submesh {0}: failed to set new array of {1} vertices", name, vertices.Length));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts indices from minIndex to minIndex plus the vertex count minus 1. With minIndex
        /// 100 and 100 vertices, index 150 writes local vertex 50. The whole array is read and
        /// written back on each call, so SetVertices suits bulk changes better.
        /// </summary>
        public bool SetVertex(int superMeshIndex, Vector3 vertex)
        {
            Mesh mesh = _meshFilter.sharedMesh;
            if(mesh == null)
            {
                return false;
            }
            Vector3[] vertices = mesh.vertices;
            int maxIndex = _minIndex + vertices.Length;
            if (superMeshIndex < _minIndex || superMeshIndex >= maxIndex)
            {
                return false;
            }
            vertices[superMeshIndex - _minIndex] = vertex;
            mesh.vertices = vertices;
            return true;
        }

        /// <summary>
        /// Uses the same range check as SetVertex. A missing mesh or an out-of-range index returns
        /// the NaN sentinel instead of throwing.
        /// </summary>
        public Vector3 GetVertex(int superMeshIndex)
        {
            Mesh mesh = _meshFilter.sharedMesh;
            if(mesh == null)
            {
                return s_errorVertex;
            }
            Vector3[] vertices = mesh.vertices;
            int maxIndex = _minIndex + vertices.Length;
            if (superMeshIndex < _minIndex || superMeshIndex >= maxIndex)
            {
                return s_errorVertex;
            }
            return vertices[superMeshIndex - _minIndex];
        }

        /// <summary>
        /// Does nothing before a mesh has been assigned.
        /// </summary>
        public void Optimize()
        {
            if (_meshFilter.sharedMesh != null)
            {
                _meshFilter.sharedMesh.Optimize();
            }
        }

		#region private

		private MeshFilter _meshFilter;
		private MeshRenderer _renderer;

		/// <summary>
		/// A value of -1 means SetSubMesh has not been called yet.
		/// </summary>
		private int _fromTriangle = -1;
		private int _minIndex = -1;
        
        /// <summary>
        /// Caches the components that the RequireComponent attributes guarantee. SetSubMesh and
        /// every mesh accessor depend on these references.
        /// </summary>
        private void Awake()
		{
			_meshFilter = GetComponent<MeshFilter>();
			_renderer = GetComponent<MeshRenderer>();
		}

		#endregion // private
	}
}
