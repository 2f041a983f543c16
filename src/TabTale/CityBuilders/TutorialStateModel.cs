/*
 * Wraps the tutorial state data with properties that write through to _data and save on each
 * change. GameTime is the exception: its setter does not save, so callers that change it must call
 * Save_ or another saving setter to persist it. Reset clears every field and then saves once.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class TutorialStateModel : StateModel<TutorialStateData>
	{
		public TutorialStateModel()
		{
		}

		public int CurrentTutorial
		{
			get
			{
				return _data.currentTutorial;
			}
			set
			{
				_data.currentTutorial = value;
				Save();
			}
		}

		public bool IsFinished
		{
			get
			{
				return _data.isFinished;
			}
			set
			{
				_data.isFinished = value;
				Save();
			}
		}

		public float GameTime
		{
			get
			{
				return _data.gameTime;
			}
			// Has no Save, unlike the other setters, so a time change stays in memory until the
			// next save.
			set
			{
				_data.gameTime = value;
			}
		}

		public bool RecipeHintShown
		{
			get
			{
				return _data.recipeHintShown;
			}
			set
			{
				_data.recipeHintShown = value;
				Save();
			}
		}

		public bool LockedRecipeHintShown
		{
			get
			{
				return _data.lockedRecipeHintShown;
			}
			set
			{
				_data.lockedRecipeHintShown = value;
				Save();
			}
		}

		public bool RewardHintShown
		{
			get
			{
				return _data.rewardHintShown;
			}
			set
			{
				_data.rewardHintShown = value;
				Save();
			}
		}

		public bool DailyTasksHintShown
		{
			get
			{
				return _data.dailyTasksHintShown;
			}
			set
			{
				_data.dailyTasksHintShown = value;
				Save();
			}
		}

		/// <summary>
		/// Publicly exposes Save.
		/// </summary>
		public void Save_()
		{
			Save();
		}

		public void Reset()
		{
			_data.currentTutorial = 0;
			_data.isFinished = false;
			_data.gameTime = 0f;
			_data.recipeHintShown = false;
			_data.lockedRecipeHintShown = false;
			_data.rewardHintShown = false;
			_data.dailyTasksHintShown = false;
			Save();
		}
	}
}
