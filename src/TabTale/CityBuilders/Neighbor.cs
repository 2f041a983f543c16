/*
 * Holds one grid cell's tile, the building on that tile at construction time, and a recipe ID.
 * EmptyGrid builds a square grid of placeholder cells.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class Neighbor
	{
		public TileView tile;
		public BuildingView building;
		public string recipeID;
		public bool outOfBound;

		/// <summary>
		/// building is read only when tile is a live Unity object, so a null tile leaves it null.
		/// </summary>
		public Neighbor (TileView tile, string recipeID) {
			this.tile = tile;
			if (this.tile) {
				building = this.tile.building;
			}
			this.recipeID = recipeID;
		}

		/// <summary>
		/// Returns dimension rows of dimension separate cells, each with no tile and BAD_RECIPE_ID.
		/// A dimension of 3 gives 3×3; zero or less gives an empty list.
		/// </summary>
		public static List<List<Neighbor>> EmptyGrid(int dimension) {
			List<List<Neighbor>> ret = new List<List<Neighbor>>();

			for (int i = 0; i < dimension; i++)
			{
				List<Neighbor> row = new List<Neighbor>();
				for (int j = 0; j < dimension; j++)
				{
					Neighbor n = new Neighbor(null, Recipe.BAD_RECIPE_ID);
					row.Add(n);
				}
				ret.Add(row);
			}

			return ret;
		}

	}
}
