using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace TabTale.CityBuilders
{
	// The saved cities as the screens see them: count, level, emptiness, reset (with the city's screenshot and
	// discovered recipes) and the reminders for buildings that finish while the player is away. A city's save time
	// is kept so that constructions go on in real time between visits.
	public class CityStateManager
	{
		private const string kSaveTimeKey = "CitySaveTime";
		private const int kNotificationIdBase = 20;		// GlobalObject uses ids 0, 1-3 and 10-18

		[Inject]
		public CityStateModel cityStateModel { get; set; }

		[Inject]
		public RecipeStateModel recipeStateModel { get; set; }

		public static string GetScreenshotPath(int index)
		{
			return Application.persistentDataPath + "/Screenshots/" + index + ".png";
		}

		public void AddNewCity()
		{
			cityStateModel.AddCity();
		}

		public int GetNumberOfSavedCities()
		{
			return cityStateModel.CityCount;
		}

		// A city starts at level 1.
		public int GetLevel(int index)
		{
			CityData city = cityStateModel.GetCity(index);
			return city == null ? 1 : Mathf.Max(1, city.level);
		}

		public bool IsCityEmpty(int index)
		{
			CityData city = cityStateModel.GetCity(index);
			return city == null || (city.ground.Count == 0 && city.air.Count == 0);
		}

		public void ResetCity(int index)
		{
			cityStateModel.ResetCity(index);
			recipeStateModel.ResetCity(index);
			PlayerPrefs.DeleteKey(kSaveTimeKey + index);
			PlayerPrefs.Save();

			string path = GetScreenshotPath(index);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		// Call after changing the city got from cityStateModel.GetCity(index).
		public void SaveCity(int index)
		{
			cityStateModel.Save_();
			PlayerPrefs.SetString(kSaveTimeKey + index, DateTime.Now.ToBinary().ToString());
			PlayerPrefs.Save();
		}

		public int GetSecondsSinceSave(int index)
		{
			long saved;
			if (!long.TryParse(PlayerPrefs.GetString(kSaveTimeKey + index, string.Empty), out saved))
			{
				return 0;
			}
			return Mathf.Max(0, (int)(DateTime.Now - DateTime.FromBinary(saved)).TotalSeconds);
		}

		// One reminder per city, when its first queued construction ("row,col,recipeId,secondsLeft") is done.
		public void ScheduleAllCityNotifications()
		{
			for (int i = 0; i < cityStateModel.CityCount; i++)
			{
				int away = GetSecondsSinceSave(i);
				float soonest = float.MaxValue;
				foreach (string entry in cityStateModel.GetCity(i).ground)
				{
					string[] fields = entry.Split(',');
					float secondsLeft;
					if (fields.Length > 3 && float.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out secondsLeft) && secondsLeft - away > 0)
					{
						soonest = Mathf.Min(soonest, secondsLeft - away);
					}
				}

				if (soonest < float.MaxValue)
				{
					GlobalObject.ScheduleNotification(kNotificationIdBase + i, DateTime.Now.AddSeconds(soonest), "Hey mayor, your new building is ready, come and see it!");
				}
			}
		}
	}
}
