/*
 * Picks which reward to offer and dispatches its reward item type. On the very first run it uses
 * the recipe configured under "RewardFirstItem" and records "FirstRewardShown". Every later run
 * picks uniformly from RecipeManager.AllRewards.
 */
using UnityEngine;
using strange.extensions.command.impl;
using System;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class RandomRewardCommand : Command
	{
		[Inject]
		public RewardReadySignal rewardReadySignal { get; set;}
		
		[Inject]
		public RecipeManager recipeManager { get; set; }

		[Inject]
		public ElementSelector elementSelector { get; set; }

		[Inject]
		public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

		public override void Execute()
		{
			Recipe recipe = null;

			// If this is the first time, always show first reward
			if (PlayerPrefs.GetInt("FirstRewardShown", 0) == 0)
			{
				// Set before the lookup, so this branch runs only once per install.
				PlayerPrefs.SetInt("FirstRewardShown", 1);

				string recipeID = generalParameterConfigModel.GetString("RewardFirstItem", string.Empty);
				recipe = recipeManager.RecipeForRecipeID(recipeID, true);
			}
			else
			{
				List<Recipe> allRewards = recipeManager.AllRewards();
				// The int overload excludes its maximum, so the index runs from 0 to Count − 1.
				int index = UnityEngine.Random.Range(0, allRewards.Count);
				recipe = allRewards[index];
			}

			rewardReadySignal.Dispatch(recipe.rewardItemType);
		}
	}
}
