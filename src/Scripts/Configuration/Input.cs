/*
 * Key names from the main configuration; InputSystem.Create parses each into a KeyCode and returns
 * null if any is unknown.
 */
namespace StarTaker.Configuration
{
	public class Input
	{
		public Input()
		{
		}
		
		public string ActivateTriggerKey { get; set; }
		public string NextScreenshotKey { get; set; }
		public string PreviousScreenshotKey { get; set; }
		public string ReloadKey { get; set; }
		public string TakeScreenshotKey { get; set; }
		public string ToggleScreenshotViewingModeKey { get; set; }
	}
}
