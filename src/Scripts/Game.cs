/*
 * Central MonoBehaviour that builds every subsystem from main.json, runs them each frame, and
 * persists progress. Start calls Initialize, which loads configuration, creates the player, scene,
 * input, sound, physics, parallax and animation systems, then reads the save file and loads its
 * current level through LoadLevel. LoadLevel detaches the old map's trigger listeners before
 * loading the new map and attaching fresh ones. Trigger changes and map-changing portals call
 * SaveGameState, and LoadLevelState restores saved targets and triggers after each load. The
 * reload key tears everything down and reruns Initialize.
 */
using System.Linq;
using UnityEngine;
using StarTaker.State;
using StarTaker.Utility;
using SIO = System.IO;

namespace StarTaker
{
	public class Game : MonoBehaviour 
	{
		/// <summary>
		/// Unity creates MonoBehaviours itself, so the constructor stores the newly created
		/// instance as the static singleton; Instance is null until that happens.
		/// </summary>
		private Game()
		{
			m_instance = this;
		}

		public static Game Instance
		{
			get
			{
				return m_instance;
			}
		}

		public InputSystem Input
		{
			get
			{
				return m_input;
			}
		}

		public Map Map
		{
			get
			{
				return m_map;
			}
		}

		public PhysicsSystem Physics
		{
			get
			{
				return m_physics;
			}
		}

		public Player Player
		{
			get
			{
				return m_player;
			}
		}

		public Scene Scene
		{
			get
			{
				return m_scene;
			}
		}

		public float DefaultPlatformMoveSpeed
		{
			get
			{
				return m_defaultPlatformMoveSpeed;
			}
		}

		/// <summary>
		/// Listeners are removed while m_map still refers to the old map, because
		/// CleanupLevelListeners walks that map's triggers. Saved level state is applied last, once
		/// the new map's scene objects exist and their listeners are attached.
		/// </summary>
		public void LoadLevel(string levelFile, string portal)
		{
			CleanupLevelListeners();
			m_scene.CleanupMap();

			m_map = Map.Load(SIO.Path.Combine(c_levelFolder, levelFile));
			m_scene.Setup(m_map, portal);
			m_parallax.Setup(m_scene);

			// A level without background music leaves the currently playing music untouched.
			if (!m_map.BackgroundMusic.IsNullOrEmpty())
			{
				m_sound.PlayMusic(m_map.BackgroundMusic);
			}

			SetupLevelListeners();
			LoadLevelState();
		}

		private void Start () 
		{
			Initialize();
		}
		
		/// <summary>
		/// Input runs first, so the movement and mode chosen this frame are what the scene and
		/// player updates see.
		/// </summary>
		private void Update () 
		{
			m_input.Update();
			m_scene.Update();
			m_player.Update();
		}	

		/// <summary>
		/// Physics steps on Unity's fixed timestep, independent of the frame rate.
		/// </summary>
		private void FixedUpdate()
		{
			m_physics.Update();
		}
		
		/// <summary>
		/// In screenshot mode the whole screen is darkened and the current screenshot is drawn
		/// inset by the configured margin.
		/// </summary>
		private void OnGUI()
		{
			if (m_input.Mode == InputSystem.InputMode.Screenshot)
			{
				DimScreen();
				GUI.DrawTexture(m_screenshotDrawRect, m_currentScreenshotTexture);
			}
		}

		/// <summary>
		/// Runs from Start and again on every reload. The scene must be set up with the player
		/// before physics and animation ask it for the player's game object.
		/// </summary>
		private void Initialize()
		{
			m_config = Configuration.MainConfiguration.Load(c_mainConfigurationFile);
			m_screenshotDrawMargin = m_config.ScreenshotDrawMargin;
			m_defaultPlatformMoveSpeed = m_config.DefaultPlatformMoveSpeed;
			m_saveGameFile = m_config.SaveGameFile;

			m_animation = AnimationSystem.Create(m_config.Animation);
			m_player = new Player(m_config.Player);
			m_scene = Scene.Create(m_config.Graphics);
			m_scene.Setup(m_player);
			m_input = InputSystem.Create(m_config.Input);
			m_sound = SoundSystem.Create(m_config.Sound);
			m_physics = PhysicsSystem.Create();
			m_parallax = ParallaxSystem.Create();

			m_physics.Setup(m_player, m_scene.GetPlayerGameObject());
			m_animation.Setup(m_player, m_scene.GetPlayerGameObject());

			m_input.ReloadRequested += OnReloadRequested;
			m_input.ScreenshotDrawRequested += OnScreenshotDrawRequested;
			m_input.PortalActivated += OnPortalActivated;

			// With a 1280x720 screen and a margin of 20, the screenshot rect is (20, 20, 1240,
			// 680).
			m_screenRect = new Rect(0, 0, Screen.width, Screen.height);
			m_screenshotDrawRect = new Rect(
				m_screenshotDrawMargin, 
				m_screenshotDrawMargin, 
				Screen.width - 2 * m_screenshotDrawMargin, 
				Screen.height - 2 * m_screenshotDrawMargin);

			// LoadGameState ends in LoadLevel, so the first level loads only after every system
			// and input handler exists.
			LoadGameState();
		}

		/// <summary>
		/// Returns early before the first level load, when there is no map yet.
		/// </summary>
		private void CleanupLevelListeners()
		{
			if (m_map == null)
			{
				return;
			}

			foreach (var trigger in m_map.Triggers)
			{
				var triggerGameObject = m_scene.GetGameObject(trigger.Name);
				if (triggerGameObject != null)
				{
					var triggerComponent = triggerGameObject.GetComponent<Trigger>();
					if (triggerComponent != null)
					{
						triggerComponent.TurnedOff -= OnTriggerStateChanged;
						triggerComponent.TurnedOn -= OnTriggerStateChanged;
					}
				}
			}
		}

		/// <summary>
		/// Each map trigger whose scene object has a Trigger component gets both state-change
		/// events routed to OnTriggerStateChanged, so flipping it saves the game.
		/// </summary>
		private void SetupLevelListeners()
		{
			foreach (var trigger in m_map.Triggers)
			{
				var triggerGameObject = m_scene.GetGameObject(trigger.Name);
				if (triggerGameObject != null)
				{
					var triggerComponent = triggerGameObject.GetComponent<Trigger>();
					if (triggerComponent != null)
					{
						triggerComponent.TurnedOff += OnTriggerStateChanged;
						triggerComponent.TurnedOn += OnTriggerStateChanged;
					}
				}
			}
		}

		/// <summary>
		/// Draws a full-screen box with a black background, then restores the previous GUI
		/// background colour so later GUI calls are unaffected.
		/// </summary>
		private void DimScreen()
		{
			var oldColor = GUI.backgroundColor;
			GUI.backgroundColor = Color.black;
			GUI.Box(m_screenRect, GUIContent.none);
			GUI.backgroundColor = oldColor;
		}

		/// <summary>
		/// InputSystem raises this only after a portal has changed the current map. The saved
		/// starting portal becomes that portal's destination, so a later reload resumes there.
		/// </summary>
		private void OnPortalActivated(object sender, System.EventArgs args)
		{
			var portal = sender as Portal;
			if (portal != null)
			{
				m_lastUsedPortal = portal.DestinationPortal;
				SaveGameState();
			}
			else
			{
				Debug.LogError("Expected a portal object as the sender for the portal-activated event.");
			}
		}

		/// <summary>
		/// Tears down the scene, player and sound and detaches the handlers from the current input
		/// system, then Initialize rebuilds every system and reloads the save file.
		/// </summary>
		private void OnReloadRequested(object sender, System.EventArgs args)
		{
			m_scene.CleanupMap();
			m_scene.CleanupPlayer();
			m_sound.Cleanup();

			m_input.ReloadRequested -= OnReloadRequested;
			m_input.ScreenshotDrawRequested -= OnScreenshotDrawRequested;
			m_input.PortalActivated -= OnPortalActivated;
			
			Initialize();
		}

		/// <summary>
		/// The sender is the newly loaded screenshot texture. The previously shown texture is
		/// destroyed before it is replaced, so textures do not pile up while browsing.
		/// </summary>
		private void OnScreenshotDrawRequested(object sender, System.EventArgs args)
		{
			 var currentScreenshot = sender as Texture2D;
			 if (currentScreenshot != null)
			 {
			 	UnityEngine.Object.Destroy(m_currentScreenshotTexture);
			 	m_currentScreenshotTexture = currentScreenshot;
			 }
		}

		private void OnTriggerStateChanged(object sender, System.EventArgs args)
		{
			SaveGameState();
		}

		/// <summary>
		/// The saved level name gets the .tmx extension appended; for example, level Cave loads
		/// Cave.tmx from the Levels folder, entered at the saved starting portal.
		/// </summary>
		private void LoadGameState()
		{
			m_gameState = State.Game.Load(m_saveGameFile);
			m_lastUsedPortal = m_gameState.StartingPortal;

			LoadLevel(m_gameState.CurrentLevel + c_mapFileExtension, m_gameState.StartingPortal);
		}

		/// <summary>
		/// A level with no saved entry keeps the state its map was loaded with. Each map target and
		/// trigger is matched by name to its saved entry; a missing entry is logged and skipped,
		/// and scene objects without the expected component are left alone.
		/// </summary>
		private void LoadLevelState()
		{
			if (!m_gameState.Levels.ContainsKey(m_map.Name))
			{
				return;
			}

			var level = m_gameState.Levels[m_map.Name];
			foreach (var targetMapObject in m_map.Targets)
			{
				var target = level.Targets.FirstOrDefault(delegate(State.Target t)
				{
					return t.Name == targetMapObject.Name;
				});
				if (target == null)
				{
					Debug.LogError("No save game state found for target '{0}' in level '{1}'.".FormatInvariant(targetMapObject.Name, m_map.Name));
					continue;
				}

				var targetGameObject = m_scene.GetGameObject(targetMapObject.Name);
				if (targetGameObject != null)
				{
					var onOffTargetComponent = targetGameObject.GetComponent<OnOffTarget>();
					if (onOffTargetComponent != null)
					{
						onOffTargetComponent.LoadFromState(target);
					}
				}
			}

			foreach (var triggerMapObject in m_map.Triggers)
			{
				var trigger = level.Triggers.FirstOrDefault(delegate(State.Trigger t)
				{
					return t.Name == triggerMapObject.Name;
				});
				if (trigger == null)
				{
					Debug.LogError("No save game state found for trigger '{0}' in level '{1}'.".FormatInvariant(triggerMapObject.Name, m_map.Name));
					continue;
				}

				var triggerGameObject = m_scene.GetGameObject(triggerMapObject.Name);
				if (triggerGameObject != null)
				{
					var triggerComponent = triggerGameObject.GetComponent<Trigger>();
					if (triggerComponent != null)
					{
						triggerComponent.LoadFromState(trigger);
					}
				}
			}
		}

		/// <summary>
		/// Records the current level and last portal and creates the level entry on its first save.
		/// Each target and trigger that has a component then replaces its saved entry by name, or
		/// is appended if absent. Finally the whole state is written to the save file.
		/// </summary>
		private void SaveGameState()
		{
			m_gameState.CurrentLevel = m_map.Name;
			m_gameState.StartingPortal = m_lastUsedPortal;
			if (!m_gameState.Levels.ContainsKey(m_map.Name))
			{
				m_gameState.Levels[m_map.Name] = new State.Level();
			}

			var level = m_gameState.Levels[m_map.Name];
			foreach (var targetMapObject in m_map.Targets)
			{
				var targetGameObject = m_scene.GetGameObject(targetMapObject.Name);
				if (targetGameObject != null)
				{
					var onOffTargetComponent = targetGameObject.GetComponent<OnOffTarget>();
					if (onOffTargetComponent != null)
					{
						// FindIndex returns -1 when no saved entry has this name, which selects
						// the append branch.
						var targetIndex = level.Targets.FindIndex(delegate(State.Target t) { return t.Name == targetMapObject.Name; });
						if (targetIndex == -1)
						{
							level.Targets.Add(onOffTargetComponent.SaveToState());
						}
						else
						{
							level.Targets[targetIndex] = onOffTargetComponent.SaveToState();
						}
					}
				}
			}

			foreach (var triggerMapObject in m_map.Triggers)
			{
				var triggerGameObject = m_scene.GetGameObject(triggerMapObject.Name);
				if (triggerGameObject != null)
				{
					var triggerComponent = triggerGameObject.GetComponent<Trigger>();
					if (triggerComponent != null)
					{
						var triggerIndex = level.Triggers.FindIndex(delegate(State.Trigger t) { return t.Name == triggerMapObject.Name; });
						if (triggerIndex == -1)
						{
							level.Triggers.Add(triggerComponent.SaveToState());
						}
						else
						{
							level.Triggers[triggerIndex] = triggerComponent.SaveToState();
						}
					}
				}
			}

			m_gameState.Save(m_saveGameFile);
		}
		
		private Map m_map;
		private Player m_player;
		private AnimationSystem m_animation;
		private Scene m_scene;
		private InputSystem m_input;
		private SoundSystem m_sound;
		private PhysicsSystem m_physics;
		private ParallaxSystem m_parallax;
		private Configuration.MainConfiguration m_config;
		private string m_saveGameFile;
		private static Game m_instance = null;
		/// <summary>
		/// Whole save state; Levels maps a level name to its saved targets and triggers.
		/// </summary>
		private State.Game m_gameState;
		private Rect m_screenRect;
		private Rect m_screenshotDrawRect;
		private Texture2D m_currentScreenshotTexture;
		private float m_screenshotDrawMargin;
		private float m_defaultPlatformMoveSpeed;
		/// <summary>
		/// Portal to enter on the next load. It is set from the save file and updated whenever a
		/// portal changes the map.
		/// </summary>
		private string m_lastUsedPortal;

		private const string c_mainConfigurationFile = "main.json";
		private const string c_levelFolder = "Levels";
		private const string c_mapFileExtension = ".tmx";
	}
}
