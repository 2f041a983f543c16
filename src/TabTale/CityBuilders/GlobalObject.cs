/*
 * Picks a quality level from the platform, CPU and memory on Awake, creates the screenshots folder
 * and turns notifications off while the game runs. When the app pauses it turns notifications on,
 * schedules fixed reminders, a refill reminder if the stored time is still ahead, and asks
 * whichever city controller is in the scene to save and schedule city notifications. Returning
 * cancels them all again. A resume event, except the first, destroys the other persistent objects
 * and switches to the main menu. Static helpers show ad popups and keep the reward data of the
 * last rewarded one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Stores;
using TabTale.Plugins.PSDK;
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class GlobalObject : MonoBehaviour
	{
		/// <summary>
		/// PlayerPrefs key whose value must be a decimal string of a DateTime.ToBinary result, as
		/// GetRestoreMaterialsDate parses it that way.
		/// </summary>
		public const string kRestoreMaterialsTimeKey = "RestoreMaterialsTime";

        private const string fakeInterstitialAdPrefabPath = "Prefabs/Shared/FakeInterstitialAd";
        private const string fakeRewardedAdPrefabPath = "Prefabs/Shared/FakeRewardedAd";

        /// <summary>
        /// Shared by all instances; each rewarded popup overwrites it, while interstitial popups
        /// leave it unchanged.
        /// </summary>
        public static GameElementData lastCachedReward = null;

        public static bool fakeInterstitialAds = false;
        public static bool fakeRewardedAds = false;
        
        #region Static methods

        public static void ShowFakeInterstitialAd()
        {
            ShowFakeAd(true);
        }

        public static void ShowFakeRewardedAd(GameElementData data)
        {
            ShowFakeAd(false, data);
        }

        /// <summary>
        /// Loads the prefab from Resources on every call and needs an object named PopupCanvas in
        /// the scene; if either is missing the call throws.
        /// </summary>
        private static void ShowFakeAd(bool isInterstitial, GameElementData data = null)
        {
            var adPrefab = UnityEngine.Resources.Load<GameObject>(isInterstitial ? fakeInterstitialAdPrefabPath : fakeRewardedAdPrefabPath);
            var ad = Instantiate(adPrefab);
            ad.transform.SetParent(GameObject.Find("PopupCanvas").transform);
            // SetParent keeps the world position by default, so local position and scale are reset
            // afterwards to centre the popup at unit scale.
            ad.transform.localPosition = Vector3.zero;
            ad.transform.localScale = Vector3.one;
            if (!isInterstitial)
            {
                lastCachedReward = data;
            }
        }
        #endregion

        #region MonoBehaviour

        void Awake()
		{
            AdjustQuality();
			CreateRequiredDirectories();
            // Clears reminders scheduled on an earlier pause so they do not fire while the game is
            // being played.
            UTNotifications.Manager.Instance.CancelAllNotifications();
            UTNotifications.Manager.Instance.SetNotificationsEnabled(false);
        }

		void OnApplicationPause(bool pause)
		{
            if(!pause)
            {
                UTNotifications.Manager.Instance.CancelAllNotifications();
                UTNotifications.Manager.Instance.SetNotificationsEnabled(false);
            }
            else
            {
                // Notifications are enabled before anything is scheduled below.
                UTNotifications.Manager.Instance.SetNotificationsEnabled(true);

                // schedule a basic set of notifications
                GlobalObject.ScheduleDefaultNotifications();

                // schedule a notification for restoring materials
                DateTime restoreMaterialsDate = GlobalObject.GetRestoreMaterialsDate();
                // A default value means no time was stored, and past times are skipped; id 0 keeps
                // this reminder apart from ids 1–3 and 10–18 used by the default set.
                if (restoreMaterialsDate != default(DateTime) && restoreMaterialsDate.CompareTo(DateTime.Now) > 0)
                {
                    GlobalObject.ScheduleNotification(0, restoreMaterialsDate, "All materials have been refilled, come build the city of your dreams!");
                }

                MainMenuController mainMenu = FindObjectOfType<MainMenuController>();
                CitySelectController citySelect = FindObjectOfType<CitySelectController>();
                CityViewController cityView = FindObjectOfType<CityViewController>();
                CityStateManager cityStateMgr = null;

                // Only one manager is used, taken in this order of priority: main menu, then city
                // select, then city view.
                if (mainMenu != null)
                {
                    cityStateMgr = mainMenu.cityStateManager;
                }
                else if (citySelect != null)
                {
                    cityStateMgr = citySelect.cityStateManager;
                }
                else if (cityView != null)
                {
                    cityStateMgr = cityView.cityStateManager;

                    //save all cities, and cities that are workers destinations
                    if (cityView.cityIndex != -1 && !TopTownsPopup.topTownClicked)
                    {
                        cityView.SaveGame();
                    }
                }

                if (cityStateMgr != null)
                {
                    cityStateMgr.ScheduleAllCityNotifications();
                }
            }
        }

        private void OnEnable()
        {
            // The handler is added here and removed in OnDisable, so a disabled or destroyed
            // object is no longer called.
            PsdkEventSystem.Instance.onResumeEvent += HandleOnResumeEvent;
        }
        
        private void OnDisable()
        {
            PsdkEventSystem.Instance.onResumeEvent -= HandleOnResumeEvent;
        }

        /// <summary>
        /// Static, so it outlives this object; the first resume event only clears it and never
        /// restarts.
        /// </summary>
        private static bool isFirstLaunch = true;

        private void HandleOnResumeEvent(AppLifeCycleResumeState resumeState)
        {
            //report to PS that app is ready so that game popups / dialogs will not be shown when interrupting
            PSDKMgr.Instance.AppIsReady();

            if (!isFirstLaunch && resumeState == AppLifeCycleResumeState.ALCRS_RESTART_APP)
            {
                //make sure app is base scene, only then IAP - since it's possiable we are processing in CitySelect
                StartCoroutine(RestartApp()); 
            }

            isFirstLaunch = false;
        }

        /// <summary>
        /// Resets the city select launch flag, destroys every DoNotDestroy object except one on
        /// this game object, then switches scene.
        /// </summary>
        private IEnumerator RestartApp()
        {
            CitySelectController.isFirstLaunch = true;
                
            //restart the game - destroy all DndNotDestory objects then switch to the restart scene ie MainMenu
            //this will cause the game to get all reset and start all scenes from scratch
            foreach(var dnd in FindObjectsOfType<DoNotDestroy>())
            {
                if(dnd.gameObject != gameObject)
                    Destroy(dnd.gameObject);
            }
            // Destroy takes effect at the end of the frame, so waiting one frame lets those
            // objects be gone before the main menu loads.
            yield return null;
            GameApplication.Instance.SceneManager.SwitchScene("MainMenu");
        }
        #endregion 

        #region Methods

        /// <summary>
        /// The iPhone branch leaves the project's quality level unchanged; on Android an ARMv6
        /// processor forces level 0, otherwise memory decides. For example, 768 MB gives level 4
        /// and 1024 MB gives level 5. The true argument also applies the expensive changes.
        /// </summary>
        void AdjustQuality()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                int memoryMB = SystemInfo.systemMemorySize;
                // A null processor type becomes empty, and names shorter than five characters are
                // compared whole so Substring cannot throw.
                string CPUname = SystemInfo.processorType ?? string.Empty;
                string ARM = "ARMv6";
                string cpuPrefix = CPUname.Length >= 5 ? CPUname.Substring(0, 5) : CPUname;


                if (cpuPrefix.Equals(ARM))
                {
                    QualitySettings.SetQualityLevel(0, true);                                   // ARMv6 devices will have lowest quality
                }
                else if (memoryMB < 128)                                                        // Android devices with less than 128MB
                {
                    QualitySettings.SetQualityLevel(1, true);
                }
                else if (memoryMB < 256)                                                        // Android devices with less than 256MB
                {
                    QualitySettings.SetQualityLevel(2, true);
                }
                else if (memoryMB < 512)                                                        // Android devices inbetween will get a higher quality setting
                {
                    QualitySettings.SetQualityLevel(3, true);
                }
                else if (memoryMB < 1024)                                                       // Android devices inbetween will get a higher quality setting
                {
                    QualitySettings.SetQualityLevel(4, true);
                }
                else                                                                            // Android devices with 1024MB or more will have highest quality
                {
                    QualitySettings.SetQualityLevel(5, true);
                }
            }
            else
            {
                QualitySettings.SetQualityLevel(5, true);                                       // play in maximum quality on other platforms, e.g. the Unity Editor
            }
        }

		void CreateRequiredDirectories()
		{
			//createe the required directories if they don't exist
			var paths = new List<string>();
			// CreateDirectory also creates any missing parent folders, and more paths can be added
			// to the list.
			paths.Add(Application.persistentDataPath + "/Screenshots/");
			
			foreach(string path in paths)
			{
				if(!Directory.Exists(path))
					Directory.CreateDirectory(path);
			}
		}
		
		/// <summary>
		/// Returns default(DateTime) when the key is unset or empty; a stored value that is not a
		/// number makes Convert.ToInt64 throw.
		/// </summary>
		public static DateTime GetRestoreMaterialsDate()
		{
			string key = kRestoreMaterialsTimeKey;
			string restoreMaterialDateStr = PlayerPrefs.GetString(key);
			if (!string.IsNullOrEmpty(restoreMaterialDateStr))
			{
				return DateTime.FromBinary(Convert.ToInt64(restoreMaterialDateStr));
			}
			return default(DateTime);
		}

        public static void ScheduleDefaultNotifications()
        {
            // schedule notifications for one, two and four days in the future at 17:00
            DateTime today = DateTime.Today;
            // Uses local midnight, so the first reminder is tomorrow at 17:00 local time. Example:
            // a pause on Monday gives Tuesday, Wednesday and Friday at 17:00.
            DateTime ntc1 = today.AddDays(1).AddHours(17);
            DateTime ntc2 = ntc1.AddDays(1);
            DateTime ntc3 = ntc2.AddDays(2);

            DateTime nextWeeklyNtc = ntc3;
            // A do-while always moves at least one day, so if ntc3 is itself a Friday the weekly
            // series starts a week later. In the Monday example it starts the following Friday.
            do
            {
                nextWeeklyNtc = nextWeeklyNtc.AddDays(1);
            } while (nextWeeklyNtc.DayOfWeek != DayOfWeek.Friday);

            GlobalObject.ScheduleNotification(1, ntc1, "Hey mayor, come back and visit your residents!");
            GlobalObject.ScheduleNotification(2, ntc2, "Hey mayor, come back and visit your residents!");
            GlobalObject.ScheduleNotification(3, ntc3, "Hey mayor, come back and visit your residents!");

            // also add a recurring weekly notification 
            for (int i = 0; i < 9; i++)
            {
                DateTime weeklyNotification = nextWeeklyNtc.AddDays(7 * i);
                GlobalObject.ScheduleNotification(10 + i, weeklyNotification, "Hey mayor, come back and visit your residents!");
            }
        }

        public static void ScheduleNotification(int id, DateTime date, string text)
        {
            // Every reminder has the same fixed title, and the last two arguments are passed the
            // same way for every id.
            UTNotifications.Manager.Instance.ScheduleNotification(date, "City Builders", text, id, null, "citybuilders");
        }
        #endregion
    }
}
