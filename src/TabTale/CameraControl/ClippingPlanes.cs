/*
 * Serializable pair of camera near and far clip distances, defaulting to 0.03 and 1000, with value
 * equality and a copy method.
 */
using System;
using UnityEngine;

namespace TabTale.CameraControl
{
	[Serializable]
	public class ClippingPlanes
	{
	    public float nearPlane = 0.03f;
	    public float farPlane = 1000;
	    
		public override bool Equals (object obj)
		{
			var clipPlanes = obj as ClippingPlanes;			
			if (clipPlanes == null)
				return false;
			
			// Exact float comparison, so only identical values count as equal.
			return nearPlane == clipPlanes.nearPlane && farPlane == clipPlanes.farPlane;
		}
		
        public ClippingPlanes Clone()
        {
            return new ClippingPlanes()
            {
                nearPlane = nearPlane,
                farPlane = farPlane,
            };
        }
	}
}
