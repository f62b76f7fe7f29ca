/*
 * Player tuning from the main configuration: the animation map file name plus jump, speed, force
 * and climbing values.
 */
namespace StarTaker.Configuration
{
	public class Player
	{
		public Player()
		{
		}

		public string AnimationFile { get; set; }
		public float JumpForce { get; set; }
		public float MaxSpeed { get; set; }
		public float MoveForce { get; set; }
		public float ClimbSpeed { get; set; }
	}
}
