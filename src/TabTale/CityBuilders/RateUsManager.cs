/*
 * Shows the rate-us popup from satisfaction points. The first popup can only come from a forcing
 * call; later ones come when the rate-us service reports a small satisfaction point. It appears
 * only while the happiness meter is active.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class RateUsManager
	{
		const string kRateUsPopupPrefabPath = "Prefabs/UI/RateUsPopup";
		const string kHasInitialBeenForced = "HasInitialBeenForced";

		[Inject]
		public IRateUsService rateUsService { get; set; }

		[PostConstruct]
		public void Init()
		{
		}

		public void AddSatisfactionPoints(int points, bool forceInitial = false)
		{
            bool showRateUs = false; 
			// Until an initial forced show has happened, calls without forceInitial are ignored.
			// The flag is stored before the meter check, so the forced show is used up even if the
			// popup does not appear.
			if(PlayerPrefs.GetInt(kHasInitialBeenForced) == 0)
			{
				if(!forceInitial)
				{
					return;
				}
				showRateUs = true;
				PlayerPrefs.SetInt(kHasInitialBeenForced,1);
				PlayerPrefs.Save();
			}
			// The service is asked once per point, and any true result shows the popup. A points
			// value of 3 makes three calls; zero or a negative value makes none.
			for(int i = 0; i < points; i++)
			{
				if(SmallSatisfactionPointReached()) 
				{
					showRateUs = true;
				}
			}
			if(showRateUs && CityViewController.Instance.rewardButtonView.happinessMeterObj.activeInHierarchy) // only shows if player has happiness jar open
			{
				ShowRateUs();
			}
		}

		private bool SmallSatisfactionPointReached()
		{
			bool smallVictory = rateUsService.SmallSatisfactionPointReached();

			return smallVictory;
		}

		private void ShowRateUs()
		{
			rateUsService.ShouldShowRateUs();
			// The popup is parented under the object named PopupCanvas and reset to unit scale and
			// zero position.
			GameObject rateUsPopupPrefab = GameObject.Instantiate(Resources.Load<GameObject>(kRateUsPopupPrefabPath));
			rateUsPopupPrefab.transform.SetParent(GameObject.Find("PopupCanvas").transform);
			rateUsPopupPrefab.transform.localScale = Vector3.one;
			rateUsPopupPrefab.transform.localPosition = Vector3.zero;
		}

	}
}
