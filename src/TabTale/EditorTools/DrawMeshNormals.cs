/*
 * When enabled, draws each vertex normal of the attached mesh as a world-space gizmo line with the
 * chosen color and length.
 */
using UnityEngine;

namespace TabTale.EditorTools
{
	[RequireComponent(typeof(MeshFilter))]
	public class DrawMeshNormals : MonoBehaviour
	{
		public bool active = false;
		public Color color = Color.blue;
		public float length = 0.5f;

		void OnDrawGizmos()
		{
			if( !active )
				return;

			MeshFilter filter = GetComponent<MeshFilter>();
			if( filter == null )
				return;

			Mesh mesh = filter.sharedMesh;
			if( mesh == null )
				return;

			Vector3[] vertices = mesh.vertices;
			Vector3[] normals = mesh.normals;
			// The previous gizmo color is restored after the loop so that other gizmo drawing is
			// unaffected.
			Color oldColor = Gizmos.color;
			Gizmos.color = color;
			for(int i = 0; i < vertices.Length; i++)
			{
				// The normal is scaled in mesh space before both ends are transformed, so the
				// object's scale also stretches the line.
				Gizmos.DrawLine( transform.TransformPoint(vertices[i]), transform.TransformPoint(vertices[i] + length * normals[i]) );
			}
			Gizmos.color = oldColor;
		}
	}
}
