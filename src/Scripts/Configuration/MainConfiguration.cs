/*
 * Reads the game's settings from a JSON file in the streaming-assets Configuration folder, mapping
 * dash-case JSON keys onto these properties and the nested section classes. Load is the only way
 * to build an instance. An I/O failure is rethrown as ArgumentException naming the file.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using StarTaker.Utility;

namespace StarTaker.Configuration
{
	public class MainConfiguration
	{
		private MainConfiguration()
		{
		}

		public static MainConfiguration Load(string path)
		{
			try
			{
				using (var fileStream = new FileStream(Path.Combine(c_configurationFolderPath, path), FileMode.Open, FileAccess.Read))
				using (var streamReader = new StreamReader(fileStream))
				{
					var serializer = JsonSerializer.Create(new JsonSerializerSettings
					{
						ContractResolver = new DashCasePropertyNamesContractResolver()
					});

					return serializer.Deserialize<MainConfiguration>(new JsonTextReader(streamReader));
				}
			}
			catch (IOException ex)
			{
				throw new ArgumentException("Configuration file {0} failed to load with error '{1}'.".FormatInvariant(path,
					ex.Message));
			}
		}

		public Animation Animation { get; set; }
		public Graphics Graphics { get; set; }
		public Input Input { get; set; }
		public Sound Sound { get; set; }
		public Player Player { get; set; }
		public string SaveGameFile { get; set; }
		public float ScreenshotDrawMargin { get; set; }
		public float DefaultPlatformMoveSpeed { get; set; }

		private static readonly string c_configurationFolderPath = Path.Combine(Application.streamingAssetsPath, "Configuration");
	}
}
