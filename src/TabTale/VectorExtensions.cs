/*
 * Geometric helpers over Vector3 and Ray. Point-to-ray work splits origin - p into its part along
 * the ray direction and the remaining perpendicular part. That relies on the direction having unit
 * length, which Ray guarantees by normalizing it.
 */
using UnityEngine;

namespace TabTale
{
    /// <summary>Aggregates geometric helpers for vectors, points and rays.</summary>
    public static class VectorExtensions
    {
        /// <summary>Gets the angle, in radians, between two vectors.</summary>
        public static float AngleWith(this Vector3 u, Vector3 v)
        {
            float cosine = Dot(u, v) / (u.magnitude * v.magnitude);
            // Clamping keeps rounding from pushing the cosine past ±1, where Acos returns NaN.
            // Example: (1,0,0) and (0,1,0) give a cosine of 0 and an angle of π/2.
            return Mathf.Acos(Mathf.Clamp(cosine, -1f, 1f));
        }

        /// <summary>Gets the ray going from a point perpendicularly towards a given ray.</summary>
        public static Ray RayTo(this Vector3 p, Ray ray)
        {
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            // This is the vector from p to the closest point on the line; when p lies on the line
            // it is zero, and the returned direction is zero too.
            Vector3 perpendicular = origin - p - Dot(origin - p, direction) * direction;
            return new Ray(p, perpendicular.normalized);
        }

        /// <summary>Gets the ray going from the nearest point of a given ray perpendicularly towards a point.</summary>
        public static Ray RayFrom(this Vector3 p, Ray ray)
        {
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 perpendicular = origin - p - Dot(origin - p, direction) * direction;
            Vector3 foot = p + perpendicular;
            return new Ray(foot, -perpendicular.normalized);
        }

        /// <summary>Gets the distance between a point and a ray.</summary>
        public static float Distance(this Vector3 _this, Ray ray)
        {
            // The length of the cross product is the perpendicular distance to the whole line,
            // including points behind the origin. Example: origin 0, direction (1,0,0) and point
            // (5,3,0) give 3.
            return Vector3.Cross(ray.direction, _this - ray.origin).magnitude;
        }

        /// <summary>Gets the distance between two points.</summary>
        public static float Distance(this Vector3 _this, Vector3 that)
        {
            return (that - _this).magnitude;
        }

        /// <summary>Gets the dot product of two vectors.</summary>
        public static float Dot(this Vector3 _this, Vector3 that)
        {
            return Vector3.Dot(_this, that);
        }
    }
}
