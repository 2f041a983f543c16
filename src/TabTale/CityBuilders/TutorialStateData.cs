/*
 * Stores the persisted tutorial progress and hint flags under the state name "tutorialState".
 * Clone copies all seven fields into a new instance.
 */
namespace TabTale.CityBuilders
{
	public class TutorialStateData : IStateData
	{
		public int currentTutorial;
		public bool isFinished;
		public float gameTime;
		public bool recipeHintShown;
		public bool lockedRecipeHintShown;
		public bool rewardHintShown;
		public bool dailyTasksHintShown;

		public TutorialStateData()
		{
		}

		public string GetStateName()
		{
			return "tutorialState";
		}

		public string ToLogString()
		{
			// The log line includes only the tutorial index and the finished flag.
			return GetStateName() + " Current Tutorial: " + currentTutorial + " Is Finished: " + isFinished;
		}
		
		public IStateData Clone()
		{
			return new TutorialStateData()
			{
				currentTutorial = this.currentTutorial,
				isFinished = this.isFinished,
				gameTime = this.gameTime,
				recipeHintShown = this.recipeHintShown,
				lockedRecipeHintShown = this.lockedRecipeHintShown,
				rewardHintShown = this.rewardHintShown,
				dailyTasksHintShown = this.dailyTasksHintShown
			};
		}

	}
}
