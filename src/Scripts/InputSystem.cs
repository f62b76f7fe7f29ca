/*
 * Reads keyboard and axis input each frame and turns it into player commands, portal use,
 * screenshot browsing and reload requests. Create parses each configured key name into a KeyCode
 * and returns null on the first invalid one. Update checks the reload key, toggles between Normal
 * and Screenshot modes, then calls the handler for the current mode. Normal input writes movement
 * onto the game's Player and uses portals. Screenshot input cycles through saved screenshots and
 * raises ScreenshotDrawRequested with the loaded texture as sender.
 */
using UnityEngine;
using StarTaker.Utility;

namespace StarTaker
{
	public class InputSystem
	{
		/// <summary>
		/// In None, Update skips the mode toggle and both input handlers; the constructor starts in
		/// Normal.
		/// </summary>
		public enum InputMode
		{
			None,
			Normal,
			Screenshot
		};

		public event System.EventHandler ReloadRequested;
		public event System.EventHandler ScreenshotDrawRequested;
		public event System.EventHandler PortalActivated;

		private InputSystem()
		{
			Mode = InputMode.Normal;
		}

		public static InputSystem Create(Configuration.Input config)
		{
			var result = new InputSystem();

			// The || chain stops at the first key that fails to parse; the caller then gets null
			// and the partly filled instance is dropped.
			if (!LoadKeyMappingFromConfigurationValue(config.ActivateTriggerKey, ref result.m_activateTriggerKey)
				|| !LoadKeyMappingFromConfigurationValue(config.NextScreenshotKey, ref result.m_nextScreenshotKey)
				|| !LoadKeyMappingFromConfigurationValue(config.PreviousScreenshotKey, ref result.m_previousScreenshotKey)
				|| !LoadKeyMappingFromConfigurationValue(config.ReloadKey, ref result.m_reloadKey)
				|| !LoadKeyMappingFromConfigurationValue(config.TakeScreenshotKey, ref result.m_takeScreenshotKey)
				|| !LoadKeyMappingFromConfigurationValue(config.ToggleScreenshotViewingModeKey, ref result.m_toggleScreenshotViewingModeKey))
			{
				return null;
			}

			return result;
		}

		private static bool LoadKeyMappingFromConfigurationValue(string configurationValue, ref KeyCode keyMapping)
		{
			// IsDefined with a string matches member names exactly and case-sensitively, so space
			// fails where Space passes; a null value throws instead of being logged.
			var isValidKeyCode = System.Enum.IsDefined(typeof(KeyCode), configurationValue);
			if (!isValidKeyCode)
			{
				Debug.LogError("'{0}' is not a valid KeyCode value.".FormatInvariant(configurationValue));
				return false;
			}

			keyMapping = (KeyCode)System.Enum.Parse(typeof(KeyCode), configurationValue);
			return true;
		}

		public InputMode Mode { get; private set; }
		public KeyCode ActivateTriggerKey { get { return m_activateTriggerKey; } }

		public void Update()
		{
			// Reload is raised before mode handling, and the rest of this update still runs.
			if (Input.GetKeyUp(m_reloadKey))
			{
				ReloadRequested.Raise(this);
			}

			var modeSwitch = false;
			// Toggling flips between Normal and Screenshot. modeSwitch makes the screenshot
			// handler load a picture on the frame the mode is entered.
			if (Input.GetKeyUp(m_toggleScreenshotViewingModeKey) && Mode != InputMode.None)
			{
				Mode = (Mode == InputMode.Normal) ? InputMode.Screenshot : InputMode.Normal;
				modeSwitch = true;
			}

			switch(Mode)
			{
				case InputMode.Normal:
					ProcessNormalInput();
					break;
				case InputMode.Screenshot:
					ProcessScreenshotInput(modeSwitch);
					break;
			}
		}

		public void ProcessScreenshotInput(bool modeSwitch)
		{
			// With no screenshots, nothing is drawn and the index is left unchanged.
			if (m_screenshotSystem.ScreenshotPaths.Count == 0)
			{
				return;
			}

			var screenshotChanged = modeSwitch;
			if (Input.GetKeyUp(m_previousScreenshotKey))
			{
				// The index wraps both ways: with 3 screenshots, previous from 0 gives 2, and next
				// from 2 gives (2+1)%3 = 0.
				m_currentScreenshot = (m_currentScreenshot == 0) ? m_screenshotSystem.ScreenshotPaths.Count - 1 : m_currentScreenshot - 1;
				screenshotChanged = true;
			}
			else if (Input.GetKeyUp(m_nextScreenshotKey))
			{
				m_currentScreenshot = (m_currentScreenshot + 1) % m_screenshotSystem.ScreenshotPaths.Count;
				screenshotChanged = true;
			}

			if (screenshotChanged)
			{
				// A fresh texture is loaded each time the picture changes; Game destroys the one
				// it replaces.
				var currentScreenshot = Texture2DUtility.LoadTexture(m_screenshotSystem.ScreenshotPaths[m_currentScreenshot]);
				ScreenshotDrawRequested.Raise(currentScreenshot);
			}
		}

		public void ProcessNormalInput()
		{
			// Ladder and portal are read once, before any movement is set.
			var activeLadder = Game.Instance.Map.ActiveLadder;
			var activePortal = Game.Instance.Map.ActivePortal;

			float horizontal = Input.GetAxis(c_horizontalAxis);
			// Being off a ladder clears the climbing flag; only pressing up on a ladder sets it
			// again.
			if (activeLadder == null)
			{
				Game.Instance.Player.ClimbingLadder = false;
			}

			// Only full deflection (<= -1 or >= 1) moves the player. Any value in between, such as
			// 0.6 while the axis is still ramping up, sets Movement to None.
			if (horizontal <= -1)
			{
				Game.Instance.Player.Movement = Player.PlayerMovement.Left;
				if (activePortal != null && activePortal.ExitDirection == Portal.PortalExitDirection.Left)
				{
					ActivatePortal(activePortal);
				}
			}
			else if (horizontal >= 1)
			{
				Game.Instance.Player.Movement = Player.PlayerMovement.Right;
				if (activePortal != null && activePortal.ExitDirection == Portal.PortalExitDirection.Right)
				{
					ActivatePortal(activePortal);
				}
			}
			else
			{
				Game.Instance.Player.Movement = Player.PlayerMovement.None;
			}

			// Vertical input is handled after horizontal, so climbing overrides the left or right
			// movement set above. Down or up with neither a ladder nor a matching portal leaves
			// the horizontal movement in place.
			float vertical = Input.GetAxis(c_verticalAxis);
			if (vertical <= -1)
			{
				if (activeLadder != null)
				{
					Game.Instance.Player.Movement = Player.PlayerMovement.ClimbDown;
				}
				else if (activePortal != null && activePortal.ExitDirection == Portal.PortalExitDirection.Down)
				{
					ActivatePortal(activePortal);
				}
			}
			else if (vertical >= 1)
			{
				if (activeLadder != null)
				{
					Game.Instance.Player.ClimbingLadder = true;
					Game.Instance.Player.Movement = Player.PlayerMovement.ClimbUp;
				}
				else if (activePortal != null && activePortal.ExitDirection == Portal.PortalExitDirection.Up)
				{
					ActivatePortal(activePortal);
				}
			}

			// A jump needs both the physics check and a fresh press; GetButtonDown is true only on
			// the frame the button goes down.
			if (Game.Instance.Physics.PlayerCanJump())
			{
				if (Input.GetButtonDown(c_jumpButton))
				{
					Game.Instance.Player.Jump();
				}
			}

			if (Input.GetKeyUp(m_takeScreenshotKey))
			{
				m_screenshotSystem.TakeScreenshot();
			}
		}

		/// <summary>
		/// The map is captured before Activate, so PortalActivated is raised only if activation
		/// switched Game's map; if the map stays the same, nothing is raised.
		/// </summary>
		private void ActivatePortal(Portal portal)
		{
			var map = Game.Instance.Map;
			portal.Activate();
			if (Game.Instance.Map != map)
			{
				PortalActivated.Raise(portal);
			}
		}

		private const string c_horizontalAxis = "Horizontal";
		private const string c_verticalAxis = "Vertical";
		private const string c_jumpButton = "Jump";

		private KeyCode m_activateTriggerKey;
		private KeyCode m_nextScreenshotKey;
		private KeyCode m_previousScreenshotKey;
		private KeyCode m_reloadKey;
		private KeyCode m_takeScreenshotKey;
		private KeyCode m_toggleScreenshotViewingModeKey;

		/// <summary>
		/// Index into the screenshot path list; it is kept across mode switches.
		/// </summary>
		private int m_currentScreenshot;
		private ScreenshotSystem m_screenshotSystem = ScreenshotSystem.Create();
	}
}
