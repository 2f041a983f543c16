/*
 * Pairs a list of neighbor tiles with the recipe they make up. It computes their centre as the
 * midpoint of the axis-aligned box that bounds the tiles' world positions.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class SpecialNeighbor
	{
		public List<Neighbor> neighbors;
        public Recipe recipe;
        public Neighbor unusedNeighbor;

        public SpecialNeighbor(List<Neighbor> neighbors, Recipe recipe){
            this.neighbors = neighbors;
            this.recipe = recipe;
        }

        /// <summary>
        /// Returns the midpoint of the bounding box, not the average position: tiles at x 0, 1 and
        /// 4 give 2, not 5/3. The results hold only for coordinates within plus or minus 9999. An
        /// empty list gives (0,0,0), because each axis averages 9999 and -9999.
        /// </summary>
        public Vector3 GetCenterPosition()
        {
            float minx = 9999;
            float maxx = -9999;
            float miny = 9999;
            float maxy = -9999;
            float minz = 9999;
            float maxz = -9999;

            foreach (Neighbor n in neighbors)
            {
                var position = n.tile.transform.position;
                // Get min x
                if (position.x < minx)
                {
                    minx = position.x;
                }
                // Get max x
                if (position.x > maxx)
                {
                    maxx = position.x;
                }
                // Get min y
                if (position.y < miny)
                {
                    miny = position.y;
                }
                // get max y
                if (position.y > maxy)
                {
                    maxy = position.y;
                }
                // get min z
                if (position.z < minz)
                {
                    minz = position.z;
                }
                // get max z
                if (position.z > maxz)
                {
                    maxz = position.z;
                }

            }

            return new Vector3 ((minx + maxx) / 2, (miny + maxy) / 2, (minz + maxz) / 2);
        }
	}

}
