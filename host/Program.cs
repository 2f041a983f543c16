using System;

namespace CityBuildersHost
{
	// Starts the game and feeds it the commands read from standard input, one a line.
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataPath = Environment.GetEnvironmentVariable("CITYBUILDERS_DATA");
			string platform = Environment.GetEnvironmentVariable("CITYBUILDERS_PLATFORM");
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--data") dataPath = args[i + 1];
				if (args[i] == "--platform") platform = args[i + 1];
			}
			GameHost.Boot(dataPath, platform);
			Console.WriteLine("CityBuilders host: type 'help' for the commands.");
			string line;
			while (!GameHost.QuitRequested && (line = Console.ReadLine()) != null)
			{
				string output = GameHost.Execute(line);
				if (!string.IsNullOrEmpty(output))
					Console.WriteLine(output);
			}
			return 0;
		}
	}
}
