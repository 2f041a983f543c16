using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TabTale;
using TabTale.CityBuilders;
using UnityEngine;

namespace CityBuildersHost
{
	// The host's commands, one a line: what a player does, and what the player sees.
	public static class Commands
	{
		private static readonly Dictionary<string, Func<string[], string>> _added = new Dictionary<string, Func<string[], string>>();

		// A command that a scene's part of the host adds (tap, drag, ...).
		public static void Add(string name, Func<string[], string> run)
		{
			_added[name] = run;
		}

		public static string Run(string command, string[] args)
		{
			Func<string[], string> added;
			if (_added.TryGetValue(command, out added))
				return added(args);
			switch (command)
			{
				case "help":
					return "wait <seconds> | back | pause | resume | tree [name] | prefs | quit | " + string.Join(" | ", _added.Keys);
				case "wait":
					GameHost.Run(args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 1f);
					return null;
				case "tree":
					return GameHost.Tree(args.Length > 0 ? args[0] : null);
				case "prefs":
					string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
					return File.Exists(file) ? File.ReadAllText(file) : "(no prefs saved)";
				case "back":
					StrangeRoot root = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
					root.GameRoot.GetComponent<BackButtonService>().HandleBackButton();
					GameHost.Run(0.1f);
					return null;
				case "pause":
				case "resume":
					EngineHost.SendApplicationPause(command == "pause");
					GameHost.Run(0.1f);
					return null;
				case "quit":
					Application.Quit();
					return "bye";
				default:
					return "unknown command: " + command;
			}
		}
	}
}
