using System;
using System.Collections.Generic;
using System.IO;
using CityBuildersHost;
using TabTale.CityBuilders;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CityBuilders.Tests
{
	// Each test starts a fresh engine, and boots the game through the host when it needs the game.
	public abstract class TestGame : IDisposable
	{
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "citybuilders-tests", Guid.NewGuid().ToString("N"));

		protected TestGame()
		{
			EngineHost.Reset();
			Directory.CreateDirectory(DataPath);
			Application.persistentDataPath = DataPath;
		}

		protected void Boot(string platform = null)
		{
			// A new run of the app: the input locks a tutorial sets (statics) start off, the city select screen plays its intro.
			TabTale.CityBuilders.TileView.onlyProcessClicksOnHighlightedTiles = TabTale.CityBuilders.TileView.dragDisabled = false;
			TabTale.CityBuilders.CitySelectController.isFirstLaunch = true;
			GameHost.Boot(DataPath, platform);
		}

		// A player past the tutorial, city 0 saved with these tiles (none: a new city).
		protected static void SaveFirstCityPastTheTutorial(params string[] ground)
		{
			TutorialStateModel tutorial = CityViewCommands.Get<TutorialStateModel>();
			tutorial.CurrentTutorial = 4;
			tutorial.IsFinished = true;
			CityStateModel cities = CityViewCommands.Get<CityStateModel>();
			cities.AddCity();
			cities.GetCity(0).ground = new List<string>(ground);
			cities.Save_();
		}

		protected static string Run(string command)
		{
			return GameHost.Execute(command);
		}

		public virtual void Dispose()
		{
			EngineHost.Reset();
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
