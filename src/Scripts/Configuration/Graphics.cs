/*
 * Graphics section of the main configuration: window size and fullscreen flag.
 */
namespace StarTaker.Configuration
{
	public class Graphics
	{
		public Graphics()
		{
		}

		public int Height { get; set; }	
		public int Width { get; set; }
		public bool Fullscreen { get; set; }
	}
}
