/*
 * Empty animation section of the main configuration.
 */
namespace StarTaker.Configuration
{
	public class Animation
	{
		public Animation()
		{
		}
	}
}
