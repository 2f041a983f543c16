// Stand-in for UnityEngine (engine components): Mesh, vertex data with real normal and bounds computation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Data is replaced, never changed in place, so a copy made by Object.Instantiate shares nothing mutable.
    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private Color32[] m_Colors32;
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;
        internal MeshFilter m_Owner;

        public Mesh()
        {
            name = "";
        }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Uv = (Vector2[])m_Uv.Clone();
            m.m_Colors = (Color[])m_Colors.Clone();
            m.m_Colors32 = m_Colors32 == null ? null : (Color32[])m_Colors32.Clone();
            m.m_SubMeshes = m_SubMeshes.ConvertAll(t => (int[])t.Clone());
            m.m_Bounds = m_Bounds;
            return m;
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        // Arrays are handed out and taken in as copies, as in Unity.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Normals, uv and colors of any length are stored as given here; Unity rejects an array
        /// whose length differs from vertexCount with an error and keeps the old data.
        /// </summary>
        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set
            {
                m_Colors = value == null ? new Color[0] : (Color[])value.Clone();
                m_Colors32 = null;
            }
        }

        // Bytes set through colors32 read back exactly.
        public Color32[] colors32
        {
            get { return m_Colors32 != null ? (Color32[])m_Colors32.Clone() : Array.ConvertAll(m_Colors, c => (Color32)c); }
            set
            {
                m_Colors32 = value == null ? null : (Color32[])value.Clone();
                m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c);
            }
        }

        // All sub-meshes' triangles, one after the other.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] t in m_SubMeshes) all.AddRange(t);
                return all.ToArray();
            }
            set
            {
                CheckIndices(value);
                m_SubMeshes = new List<int[]> { (int[])value.Clone() };
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                List<int[]> list = new List<int[]>(m_SubMeshes);
                while (list.Count < value) list.Add(new int[0]);
                if (value >= 0 && list.Count > value) list.RemoveRange(value, list.Count - value);
                m_SubMeshes = list;
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            CheckIndices(triangles);
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Invalid submesh index " + submesh);
            List<int[]> list = new List<int[]>(m_SubMeshes);
            list[submesh] = (int[])triangles.Clone();
            m_SubMeshes = list;
        }

        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }

        public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }

        private void CheckIndices(int[] tris)
        {
            if (tris == null) throw new ArgumentNullException("triangles");
            if (tris.Length % 3 != 0) throw new ArgumentException("Mesh.triangles: the number of indices must be a multiple of 3.");
            foreach (int i in tris)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices. IndexCount: " + tris.Length + ", VertexCount: " + m_Vertices.Length);
                }
            }
        }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[tris[i]] += face;
                    n[tris[i + 1]] += face;
                    n[tris[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>
        /// Does nothing here; in Unity it only marks the mesh as one that will change often, which
        /// leaves its data as it is.
        /// </summary>
        public void MarkDynamic() { }

        // Reorders nothing: there is no GPU cache to optimise for.
        public void Optimize() { }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Uv = new Vector2[0];
            m_Colors = new Color[0];
            m_Colors32 = null;
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
