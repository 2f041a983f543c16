/*
 * Sets up device state at launch and manages local reminder notifications around app pauses. Awake
 * clears pending notifications, picks a quality level from the platform, CPU and RAM, and creates
 * the screenshot folder under persistent data. When the app goes to the background it schedules a
 * fixed set of return reminders, and when it comes back it cancels them, so reminders are queued
 * only while the app is paused. The PSDK resume event is forwarded to PSDKMgr.AppIsReady; the
 * handler is added in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.IO;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TabTale.Plugins.PSDK;

using UTNotifications;

public class GlobalObject : MonoBehaviour 
{
	void Awake()
	{
		// Clears reminders still queued from the last background period, since the game is now
		// running.
		Manager.Instance.CancelAllNotifications();

		// Initial adjust
		AdjustQuality();
		CreateRequiredDirectories();
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
			ScheduleAllNotifications();
		else
			Manager.Instance.CancelAllNotifications();
	}

	void OnEnable()
	{
		PsdkSingleton<PsdkEventSystem>.Instance.onResumeEvent += HandleOnResumeEvent;
	}

	void OnDisable()
	{
		PsdkSingleton<PsdkEventSystem>.Instance.onResumeEvent  -= HandleOnResumeEvent;
	}

	void HandleOnResumeEvent (TabTale.Plugins.PSDK.AppLifeCycleResumeState obj)
	{
		PSDKMgr.Instance.AppIsReady();
	}

	#region Methods

	void AdjustQuality()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			int totalRam = SystemInfo.systemMemorySize;
			string cpu = SystemInfo.processorType;
			
			string arm6 = "ARMv6";
			// Compares the first five characters of the processor name with "ARMv6", and that CPU
			// gets the lowest level, 0.
			string cpuManufacturer = cpu.Substring(0, 5);
			
			if (cpuManufacturer == arm6)
			{
				QualitySettings.SetQualityLevel(0, true);
			}
			else
			{
				// For other Android devices, RAM in MB picks the level; for example, 300 MB falls
				// under 512 and gets level 3.
				if (totalRam < 128)
					QualitySettings.SetQualityLevel(1, true);
				else if (totalRam < 256)
					QualitySettings.SetQualityLevel(2, true);
				else if (totalRam < 512)
					QualitySettings.SetQualityLevel(3, true);
				else if (totalRam < 1024)
					QualitySettings.SetQualityLevel(4, true);
				else
					QualitySettings.SetQualityLevel(5, true);
			}
		}
		else
		{
			// Platforms other than iOS and Android get the highest level used here, 5, while iOS
			// is left at its current setting.
			QualitySettings.SetQualityLevel(5, true);
		}
	}

	void CreateRequiredDirectories()
	{
		List<string> directories = new List<string>()
		{
			Application.persistentDataPath + "/Screenshots/"
		};

		foreach (string directory in directories)
		{
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
		}
	}

	void ScheduleAllNotifications()
	{
		// Cancels first so that repeated pauses replace the reminders instead of stacking copies.
		Manager.Instance.CancelAllNotifications();

		DateTime today = DateTime.Today;
		// All times are local and fixed to 17:00. Traced from a Monday: dateB is Tuesday 17:00,
		// dateC is Wednesday 17:00 and dateD is Friday 17:00.
		DateTime dateB = today.AddDays(1).AddHours(17);
		DateTime dateC = dateB.AddDays(1);
		DateTime dateD = dateC.AddDays(2);
		DateTime firstFriday = dateD;
		
		// The loop adds a day before it tests, so a dateD that is already a Friday moves on to the
		// next Friday. In the Monday example that is the Friday of the following week.
		do
		{
			firstFriday = firstFriday.AddDays(1);
		}
		while (firstFriday.DayOfWeek != System.DayOfWeek.Friday);
		
		ScheduleNotification(1, dateB, "Candy City", "Hey mayor, come back and visit your residents!");
		ScheduleNotification(2, dateC, "Candy City", "Hey mayor, come back and visit your residents!");
		ScheduleNotification(3, dateD, "Candy City", "Hey mayor, come back and visit your residents!");

		// Nine weekly reminders with ids 10 to 18, starting at firstFriday.
		for (int i = 0; i < 9; i++)
		{
			DateTime date = firstFriday.AddDays(7 * i);
			
			ScheduleNotification(10 + i, date, "Candy City", "Hey mayor, come back and visit your residents!");
		}
	}

	void ScheduleNotification(int id, DateTime date, string title, string text)
	{
		Manager.Instance.ScheduleNotification(date, title, text, id, null, "citybuilders");
	}
	#endregion
}
