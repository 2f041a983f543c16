/*
 * Wraps Unity's Gizmos calls so debug points, rays and segments are drawn with one configurable
 * shape, size and color palette. Every Draw overload returns at once when active is false.
 * Otherwise it saves Gizmos.color, picks a palette entry by colorIndex modulo the palette length,
 * draws, and then restores the saved color so the caller's own gizmo color is left as it was.
 * Point overloads route to DrawSphere or DrawCube according to shape, and wireframe chooses
 * between outline and solid rendering. Because these are Gizmos calls, they only draw when invoked
 * from a component's OnDrawGizmos or OnDrawGizmosSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TabTale
{
	/// <summary>Respresents a data structure used for easier handling of Unity's Gizmos (a debugging tool to draw simple lines/shapes on screen).</summary>
    [Serializable]
    public class GizmoDrawer
    {
		/// <summary>Gets or sets the type of Gizmo to draw.</summary>
        public Shape shape;

		/// <summary>Whether to draw wireframe shapes instead of solid ones.</summary>
        public bool wireframe;
        /// <summary>Radius of the sphere, or half-width of the box drawn.</summary>
        public float radius = 0.01f;

		/// <summary>Gets or sets the Gizmo's colors, can be used for indexing points of interest.</summary>
        public Color[] colors = { Color.red, Color.grey, Color.blue, Color.white, Color.blue};
		/// <summary>Whether to draw or not.</summary>
        public bool active = true;

		/// <summary>Defines the shapes that can be drawn.</summary>
		public enum Shape
        {
            Sphere,
            Cube
        }
        
        /// <summary>
        /// Keeps the field defaults: a solid sphere of radius 0.01 with the five-color palette.
        /// </summary>
        public GizmoDrawer(){ }

		public GizmoDrawer(Shape shape, Color color, float radius)
        {
            this.shape = shape;
            // Replaces the palette with a single entry, so every colorIndex resolves to this
            // color.
            colors = new[] { color };
            this.radius = radius;
        }

		public GizmoDrawer(Shape shape, float radius)
        {
            // Leaves the default five-color palette in place.
            this.shape = shape;
            this.radius = radius;
        }

        private void DrawSphere(Vector3 pos)
        {
            if (wireframe) Gizmos.DrawWireSphere(pos, radius);
            else Gizmos.DrawSphere(pos, radius);
        }

        private void DrawCube(Vector3 pos)
        {
            // The box edge is twice radius so that a cube spans the same width as the sphere;
            // radius 0.01 gives a 0.02 edge.
            if (wireframe) Gizmos.DrawWireCube(pos, new Vector3(radius*2, radius*2, radius*2));
            else Gizmos.DrawCube(pos, new Vector3(radius * 2, radius * 2, radius * 2));
        }

		/// <summary>Draws a gizmo for a single point. An index can be used to set the color of the gizmo.</summary>
		/// <param name="pos"></param>
		/// <param name="colorIndex"></param>
		public void Draw(Vector3 pos, int colorIndex = 0)
        {
            if (!active) return;
            Color save = Gizmos.color;
            // The index wraps around the palette: with five colors, colorIndex 7 gives 7 % 5 = 2,
            // the third entry. An empty palette makes the modulo throw, and a negative index gives
            // a negative remainder that falls out of range.
            Gizmos.color = colors[colorIndex%colors.Length];
            switch (shape)
            {
                case Shape.Sphere:
                    DrawSphere(pos);
                    break;
                case Shape.Cube:
                    DrawCube(pos);
                    break;
            }
            Gizmos.color = save;
        }

		/// <summary>Iterates over a collection of points and draws the gizmo for each. An index can be used to set the color of the gizmo.</summary>
		/// <param name="pos"></param>
		/// <param name="colorIndex"></param>
		public void Draw(IEnumerable<Vector3> pos, int colorIndex = 0)
        {
            if (!active) return;
            Color save = Gizmos.color;
            Gizmos.color = colors[colorIndex%colors.Length];
            switch (shape)
            {
                case Shape.Sphere:
                    // The whole collection shares one color, and pos is enumerated once.
                    foreach(Vector3 point in pos) DrawSphere(point);
                    break;
                case Shape.Cube:
                    foreach (Vector3 point in pos) DrawCube(point);
                    break;
            }
            Gizmos.color = save;
        }

		/// <summary>Draws a Rya fromm a point (an emissor is highly recommended).</summary>
		/// <param name="ray"></param>
		/// <param name="distance"></param>
		/// <param name="colorIndex"></param>
		public void Draw(Ray ray, float distance = 10000F, int colorIndex = 0)
        {
            if (!active) return;
            Color save = Gizmos.color;
            Gizmos.color = colors[colorIndex%colors.Length];
            // Ray normalizes its direction, so the segment is exactly distance long; this overload
            // defaults to 10000 while the collection overload defaults to 1000.
            Gizmos.DrawLine(ray.origin, ray.origin + ray.direction*distance);
            Gizmos.color = save;
        }

		/// <summary>Iterates over a collection of Rays and draws a ray gizmo to each (an emissor is highly recommended).</summary>
		/// <param name="rays"></param>
		/// <param name="distance"></param>
		/// <param name="colorIndex"></param>
		public void Draw(IEnumerable<Ray> rays, float distance = 1000F, int colorIndex = 0)
        {
            if (!active) return;
            Color save = Gizmos.color;
            Gizmos.color = colors[colorIndex%colors.Length];
            foreach (var ray in rays)
            {
                Gizmos.DrawLine(ray.origin, ray.origin + ray.direction * distance);
            }
            Gizmos.color = save;
        }

		/// <summary>Draws a line between two points. In recommended to pass them as end points.</summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="colorIndex"></param>
		public void Draw(Vector3 from, Vector3 to, int colorIndex = 0)
        {
            if (!active) return;
            Color save = Gizmos.color;
            Gizmos.color = colors[colorIndex % colors.Length];
            Gizmos.DrawLine(from, to);
            // The end markers use radius as the full edge, so they are half the size of the cubes
            // drawn by DrawCube, and they are always solid whatever wireframe is set to.
            Gizmos.DrawCube(from, new Vector3(radius, radius, radius));
            Gizmos.DrawCube(to, new Vector3(radius, radius, radius));
            Gizmos.color = save;
        }
    }
}
