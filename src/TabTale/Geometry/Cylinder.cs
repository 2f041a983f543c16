/*
 * Models a finite cylinder as a center line plus a full length and a radius, and classifies points
 * against it. The axis origin is the center, so the caps sit Length/2 along the direction on each
 * side. GetRelation first uses the point's projection onto the axis to find whether it falls
 * before the bottom cap or after the top one, and only then measures its distance to the axis
 * line. Within simply tests whether that classification is Within.
 */
using System;
using UnityEngine;

namespace TabTale.Geometry
{
    /// <summary>
    /// Represents a closed volumetric shape with an 
    /// axis and circular cross sections; 
    /// the source vertices represent the parameters 
    /// necessary to generate this volume and its 
    /// cross sections as perceived on the visual editor;
    /// this last detail is of utmost importance
    /// because this way we can relate any point
    /// being collided with the volume as the handled
    /// units in the source vertices.
    /// </summary>
    [Serializable]
    public class Cylinder
    {
        /// <summary>
        /// Represents the relation between a point and
        /// this cylinder, whether inside or outside.
        /// </summary>
        public enum Relation
        {
            /// <summary>
            /// The point lies outside of this cylinder,
            /// positioned before the bottom cross-section.
            /// </summary>
            Before,

            /// <summary>
            /// The point lies outside of this cylinder,
            /// position within the cross-sections limits
            /// but pointing to the outer area.
            /// </summary>
            Near,

            /// <summary>
            /// The point lies inside this cylinder,
            /// within all its limits.
            /// </summary>
            Within,

            /// <summary>
            /// The point lies outside of this cylinder,
            /// positioned after the top cross-section.
            /// </summary>
            After
        }

        /// <summary>
        /// We model the cylinder with a contained line
        /// representing its direction and origin,
        /// and explicit parameters for length and radius.
        /// </summary>
        public Line Axis;
        
        /// <summary>
        /// Full extent along the axis, split evenly on both sides of Center.
        /// </summary>
        public float Length;
        /// <summary>
        /// Compared with the point's distance from the infinite axis line, with epsilon added as a
        /// tolerance.
        /// </summary>
        public float Radius;

        public Cylinder()
        {
        }
        
        /// <summary>
        /// A center is closely related to a line structure,
        /// it is also closely related to the axis of a line
        /// but it has a different semantic meaning,
        /// that's why we have a higher-level getter.
        /// </summary>
        public Vector3 Center
        {
            get { return Axis.origin; }
        }
        
        /// <summary>
        /// The bottom center of the cylinder;
        /// this is the smallest point on the line
        /// perpendicular to the bottom cross-section plane,
        /// the first point of our cylinder.
        /// </summary>
        public Vector3 BottomCenter
        {
            get { return Axis.origin - Length/2 * Axis.direction; }
        }
        
        /// <summary>
        /// The top center of the cylinder;
        /// this is the largest point on the line
        /// perpendicular to the top cross-section plane,
        /// the last point of our cylinder.
        /// </summary>
        public Vector3 TopCenter
        {
            get { return Axis.origin + Length/2*Axis.direction; }
        }
        
        /// <summary>
        /// The rotation this cylinder has around
        /// the Y axis, implemented here
        /// as a helper property.
        /// </summary>
        public Quaternion Rotation
        {
            // Maps Vector3.up onto the axis direction.
            get { return Quaternion.FromToRotation(Vector3.up, Axis.direction); }
        }

        /// <summary>
        /// The projection of the length vector in line with the axis,
        /// defining its magnitude.
        /// </summary>
        public Vector3 LengthVector
        {
            get { return Axis.direction*Length; }
        }

        /// <summary>
        /// Whether a point is within this cylinder's volume or not.
        /// </summary>
        public bool Within(Vector3 point, float epsilon = 0.0001f)
        {
            return GetRelation(point, epsilon) == Relation.Within;
        }

        /// <summary>
        /// Gets the relation between a point and this cylinder.
        /// </summary>
        public Relation GetRelation(Vector3 point, float epsilon = 0.0001f)
        {
            // The bound tests assume Axis.direction has unit length; the dot product against
            // LengthVector then runs from 0 at the bottom cap to Length² at the top. Example:
            // center (0,0,0), direction (0,1,0) and Length 2 put the bottom at (0,-1,0); point
            // (0.5,0.5,0) gives (0.5,1.5,0)·(0,2,0) = 3, inside 0..4.
            Vector3 centralLine = point - BottomCenter;
            var relationAlongCentralLine = centralLine.Dot(LengthVector);
            if (relationAlongCentralLine < 0)
            {
                // we're before the cylinder
                return Relation.Before;
            }
            // The cap tests have no epsilon, and points exactly on either cap count as between
            // them. In the example, point (0,2,0) gives 6 > 4, so After.
            if (relationAlongCentralLine > Length * Length)
            {
                // we're after the cylinder
                return Relation.After;
            }
            // GetRay normalizes the direction, and the distance is measured to the whole line
            // through Center; that is enough because the caps were already checked. In the
            // example, (0.5,0.5,0) is 0.5 from the line, below Radius 1 plus epsilon, so Within.
            var distance = point.Distance(Axis.GetRay());

            if (distance < Radius + epsilon)
            {
                // we're between the two cross-sections, within the volume of the cylinder
                return Relation.Within;
                
            }
            // we're not within the cylinder, but at least between the two cross-sections
            return Relation.Near;
        }
    }
}
