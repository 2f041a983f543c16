/*
 * Holds a ray's origin and direction as plain serialized fields that can be edited in the
 * inspector, and converts to and from UnityEngine.Ray.
 */
using System;
using UnityEngine;

namespace TabTale.Geometry
{
    /// <summary>
    /// Amenity class, the UnityEngine.Ray structure is a private member here,
    /// it is not possible to define a ray with its parameters in the editor,
    /// or set them outside of scripting.
    /// </summary>
    [Serializable]
    public class Line
    {

        /// <summary>
        /// The origin of the line. Called an origin
        /// to make it consistent with UnityEngine.Ray .
        /// </summary>
        public Vector3 origin;
        /// <summary>
        /// The direction of the line. Called a direction
        /// to make it consistent with UnityEngine.Ray .
        /// </summary>
        public Vector3 direction;

        public Line()
        {
        }

        public Line(Ray ray)
        {
            origin = ray.origin;
            direction = ray.direction;
        }

        public Ray GetRay()
        {
            // Ray normalizes the stored direction, so a direction of (0,2,0) comes back as
            // (0,1,0); the field itself is left unchanged.
            return new Ray(origin, direction);
        }
    }
}
