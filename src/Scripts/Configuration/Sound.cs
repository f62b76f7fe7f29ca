/*
 * Sound section of the main configuration: three string-to-string maps for music, sounds and
 * events.
 */
using System.Collections.Generic;

namespace StarTaker.Configuration
{
	public class Sound
	{
		public Dictionary<string, string> Music;
		public Dictionary<string, string> Sounds;
		public Dictionary<string, string> Events;

		public Sound()
		{
		}
	}
}
