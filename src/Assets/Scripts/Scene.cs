/*
 * Builds and tears down the Unity object hierarchy for one map and the player beneath a root
 * object named Scene. Setup(Map, string) creates a root named after the map. Under it go the
 * parallax backgrounds, each tile layer, the interactive objects and the environment colliders,
 * and then the player is moved to the named starting portal, so the player object from
 * Setup(Player) must already exist. Triggers are built before targets because each target finds
 * its trigger by object name. CleanupMap and CleanupPlayer destroy those roots so a new map or
 * player can be set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StarTaker.Utility;
using UnityEngine;

namespace StarTaker
{
  public class Scene
  {
    /// <summary>
    /// Throws ArgumentException when no active object named Scene exists, so every Scene has a root
    /// to parent map objects under.
    /// </summary>
    private Scene()
    {
      mScene = GameObject.Find("Scene");
      if (mScene == null)
        throw new ArgumentException("Failed to locate root scene GameObject 'Scene'.");
    }

    /// <summary>
    /// Returns the live list filled by Setup(Map, string), not a copy. CleanupMap swaps in a new
    /// empty list rather than clearing it, so a reference taken earlier keeps the old entries.
    /// </summary>
    public List<GameObject> ParallaxLayers
    {
      get { return mParallaxLayerGameObjects; }
    }

    public static Scene Create(Configuration.Graphics graphics)
    {
      var scene = new Scene();
      Screen.SetResolution(graphics.Width, graphics.Height, graphics.Fullscreen);
      return scene;
    }

    /// <summary>
    /// Destroying the map root also removes every child built by Setup(Map, string). Nulling the
    /// field means the next Setup call does not see the old map as still loaded.
    /// </summary>
    public void CleanupMap()
    {
      UnityEngine.Object.Destroy(mMapGameObject);
      mMapGameObject = null;
      mParallaxLayerGameObjects = new List<GameObject>();
    }

    /// <summary>
    /// The camera goes back under the scene root, keeping its world position, and is centred at x
    /// 0, y 0 at its own depth. This way a camera parented under the player is not destroyed along
    /// with the player object.
    /// </summary>
    public void CleanupPlayer()
    {
      Camera.main.transform.SetParent(mScene.transform, true);
      Camera.main.transform.position = new Vector3(0, 0, Camera.main.transform.position.z);
      UnityEngine.Object.Destroy(mPlayerGameObject);
    }

    public GameObject GetPlayerGameObject()
    {
      return mPlayerGameObject;
    }

    public string GetPlayerSortingLayer()
    {
      return c_playerSortingLayer;
    }

    public GameObject GetGameObject(string name)
    {
      return GameObject.Find(name);
    }

    public Map Map
    {
      get { return mMap; }
    }

    /// <summary>
    /// Creates the player sprite on the Player sorting layer and starts the camera following it. A
    /// second call throws while a player object is still referenced.
    /// </summary>
    public void Setup(Player player)
    {
      if (mPlayerGameObject != null)
        throw new ArgumentException("Player visuals have already been initialized!");

      var go = new GameObject(Player.NAME);
      var spriteRenderer = go.AddComponent<SpriteRenderer>();
      spriteRenderer.sprite = SpriteManager.Instance.GetSprite("player");
      spriteRenderer.sortingLayerName = c_playerSortingLayer;

      mPlayerGameObject = go;

      CameraMovement.Initialize();
      CameraMovement.Follow(mPlayerGameObject.transform);
    }

    /// <summary>
    /// A repeat call for the map whose root is still loaded is logged and skipped. A different map
    /// only logs a warning and is built anyway.
    /// </summary>
    public void Setup(Map map, string startingPortal)
    {
      if (mMapGameObject != null)
      {
        if (mMapGameObject.name == map.Name)
        {
          Debug.LogError("Attempting to initialize visuals for map '{0}' more than once; skipping operation.".FormatInvariant(map.Name));
          return;
        }
        else
        {
          Debug.LogWarning("Initializing visuals for a new map when the old map hasn't yet been cleaned up properly.");
        }
      }

      mMap = map;

      var mapGameObject = new GameObject(map.Name);
      mapGameObject.transform.SetParent(mScene.transform);

      var backgroundsGameObject = new GameObject(c_backgroundsRootName);
      backgroundsGameObject.transform.SetParent(mapGameObject.transform, true);

      // Parallax layers get negative sorting orders rising to -1 in map order; for example, three
      // layers get -3, -2 and -1. Later layers therefore draw over earlier ones, and all stay
      // behind tile layers on the Background sorting layer, which start at 0.
      var sortOrder = -map.ParallaxLayers.Count;
      foreach (var layer in map.ParallaxLayers)
      {
        var parallaxLayerGameObject = new GameObject(layer.Name);
        parallaxLayerGameObject.transform.position = new Vector2(layer.OffsetX, layer.OffsetY);
        parallaxLayerGameObject.transform.SetParent(backgroundsGameObject.transform, true);

        var spriteRenderer = parallaxLayerGameObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = layer.Sprite;
        spriteRenderer.sortingOrder = sortOrder;
        spriteRenderer.sortingLayerName = c_backgroundSortingLayer;

        layer.AddAsComponent(parallaxLayerGameObject);
        mParallaxLayerGameObjects.Add(parallaxLayerGameObject);
        sortOrder++;
      }

      // Tile layers before the Environment layer use the Background sorting layer, the Environment
      // layer uses Environment, and all later layers use Foreground. The index restarts at 0 on
      // the first Foreground layer: layers A, B, Environment, C, D get Background 0, Background 1,
      // Environment 2, Foreground 0, Foreground 1.
      var layerIndex = 0;
      var foregroundSortingLayer = c_backgroundSortingLayer;
      foreach (var layer in map.Layers)
      {
        var layerGameObject = new GameObject("{0}".FormatInvariant(layer.Name));
        layerGameObject.transform.SetParent(mapGameObject.transform);

        if (layer.Name == c_environmentLayerName)
          foregroundSortingLayer = c_environmentSortingLayer;
        else if (foregroundSortingLayer == c_environmentSortingLayer)
        {
          foregroundSortingLayer = c_foregroundSortingLayer;
          layerIndex = 0;
        }

        var tileIndex = 0;
        foreach (var tile in layer.Tiles)
        {
          var tileGameObject = new GameObject("Tile_{0}".FormatInvariant(tileIndex));
          tileGameObject.transform.position = new Vector2(tile.X, tile.Y);
          tileGameObject.transform.SetParent(layerGameObject.transform, true);
          SetupTileSprite(tile, tileGameObject, foregroundSortingLayer, layerIndex);

          tileIndex++;
        }

        layerIndex++;
      }

      var objectsGameObject = new GameObject("Objects");
      objectsGameObject.transform.SetParent(mapGameObject.transform);

      // Enum.Parse throws for a Type string that names no TriggerType member. The default branch
      // therefore only catches members without a case here, and its continue skips Init for them.
      foreach (var trigger in map.Triggers)
      {
        var triggerGameObject = new GameObject(trigger.Name);
        triggerGameObject.transform.position = new Vector2(trigger.X, trigger.Y);
        triggerGameObject.transform.SetParent(objectsGameObject.transform, true);
        SetupTileSprite(trigger, triggerGameObject, c_environmentLayerName, 0);

        Game.Instance.Physics.SetupObjectTileCollider(trigger, triggerGameObject);

        Trigger triggerComponent = null;
        switch ((MapObject.TriggerType)Enum.Parse(typeof(MapObject.TriggerType), trigger.Type))
        {
          case MapObject.TriggerType.Lever:
            triggerComponent = triggerGameObject.AddComponent<LeverTrigger>();
            break;

          case MapObject.TriggerType.PressurePad:
            triggerComponent = triggerGameObject.AddComponent<PressurePadTrigger>();
            break;

          default:
            Debug.LogError("Unrecognized trigger type '{0}".FormatInvariant(trigger.Type));
            continue;
        }

        triggerComponent.Init(trigger.Properties);
      }

      // Each target is linked by the name in its trigger_name property. GameObject.Find returns
      // whichever active object has that name, so trigger names need to be unique among active
      // objects.
      foreach (var target in map.Targets)
      {
        var targetGameObject = new GameObject(target.Name);
        targetGameObject.transform.position = new Vector2(target.X, target.Y);
        targetGameObject.transform.SetParent(objectsGameObject.transform, true);
        SetupTileSprite(target, targetGameObject, c_environmentLayerName, 0);

        Game.Instance.Physics.SetupObjectTileCollider(target, targetGameObject);

        // The sprite and collider already exist at this point, so a target lacking the property or
        // its trigger still appears in the map, just without on/off behaviour.
        if (!target.Properties.ContainsKey(c_triggerNameProperty))
        {
          Debug.LogError("Targets must have a custom property named '{0}'.".FormatInvariant(c_triggerNameProperty));
          continue;
        }
        var triggerName = target.Properties[c_triggerNameProperty];

        var triggerGameObject = GameObject.Find(triggerName);
        if (triggerGameObject == null)
        {
          Debug.LogError("Failed to locate target's trigger object '{0}'.".FormatInvariant(triggerName));
          continue;
        }

        switch ((MapObject.TargetType)Enum.Parse(typeof(MapObject.TargetType), target.Type))
        {
          case MapObject.TargetType.OnOff:
            var trigger = triggerGameObject.GetComponent<Trigger>();
            OnOffTarget.AddComponent(targetGameObject, trigger, target.Properties);
            break;

          default:
            Debug.LogError("Unrecognized target type '{0}".FormatInvariant(target.Type));
            continue;
        }
      }

      foreach (var mover in map.MovingObjects)
      {
        var moverGameObject = new GameObject(mover.Name);
        moverGameObject.transform.position = new Vector2(mover.X, mover.Y);
        moverGameObject.transform.SetParent(objectsGameObject.transform, true);
        SetupTileSprite(mover, moverGameObject, c_environmentLayerName, 0);

        Game.Instance.Physics.SetupObjectTileCollider(mover, moverGameObject);

        var movingObject = moverGameObject.AddComponent<MovingObject>();
        movingObject.Init(mover.Properties);
      }

      GameObject startingPortalGameObject = null;

      // Both required properties are checked before anything is created, so a portal missing
      // either leaves no object behind and can never be the starting portal.
      foreach (var portal in map.Portals)
      {
        if (!portal.Properties.ContainsKey(c_exitDirectionProperty))
        {
          Debug.LogError("Portals must have a custom property named '{0}'.".FormatInvariant(c_exitDirectionProperty));
          continue;
        }

        if (!portal.Properties.ContainsKey(c_destinationProperty))
        {
          Debug.LogError("Portals must have a custom property named '{0}'.".FormatInvariant(c_destinationProperty));
          continue;
        }

        var portalGameObject = new GameObject(portal.Name);
        portalGameObject.transform.position = new Vector2(portal.X, portal.Y);
        portalGameObject.transform.SetParent(objectsGameObject.transform, true);
        SetupTileSprite(portal, portalGameObject, c_environmentLayerName, 0);

        Game.Instance.Physics.SetupObjectTileCollider(portal, portalGameObject, true);

        Portal.Create(portalGameObject, map, portal.Properties[c_exitDirectionProperty], portal.Properties[c_destinationProperty]);

        // Every portal is compared, so when several share the starting name the last one wins.
        if (portal.Name == startingPortal)
          startingPortalGameObject = portalGameObject;
      }

      // Map colliders come only from the first tile layer named Environment. A map without one
      // gets no Colliders root.
      var environmentLayer = map.Layers.Where(layer => layer.Name == c_environmentLayerName).FirstOrDefault();
      if (environmentLayer != null)
      {
        var collidersGameObject = new GameObject(c_collidersRootName);
        collidersGameObject.transform.SetParent(mapGameObject.transform, true);

        Game.Instance.Physics.SetupMapTileColliders(map, environmentLayer, collidersGameObject);
      }

      mMapGameObject = mapGameObject;

      // Placing the player needs mPlayerGameObject, so Setup(Player) must have run before this.
      if (startingPortalGameObject != null)
        MovePlayerToPortal(map, startingPortalGameObject);
      else
        Debug.LogError("Starting portal '{0}' was not found for level '{1}'.".FormatInvariant(startingPortal, map.Name));
    }

    /// <summary>
    /// Mirrors the player by negating localScale.x when facing and movement disagree; for example,
    /// moving Left with scale.x 1 gives -1. Movement other than Left or Right leaves the scale
    /// alone.
    /// </summary>
    public void Update()
    {
      if (PlayerIsFacingOppositeDirectionOfMovement())
      {
        var localScale = mPlayerGameObject.transform.localScale;
        localScale.x *= -1;
        mPlayerGameObject.transform.localScale = localScale;
      }
    }

    private bool PlayerIsFacingOppositeDirectionOfMovement()
    {
      return (Game.Instance.Player.Movement == Player.PlayerMovement.Left && mPlayerGameObject.transform.localScale.x > 0) ||
             (Game.Instance.Player.Movement == Player.PlayerMovement.Right && mPlayerGameObject.transform.localScale.x < 0);
    }

    /// <summary>
    /// Does nothing when the object has no Portal component. Otherwise it places the player on the
    /// portal and calls EnableCooldown on it.
    /// </summary>
    private void MovePlayerToPortal(Map map, GameObject portalGameObject)
    {
      var portal = portalGameObject.GetComponent<Portal>();
      if (portal != null)
      {
        Debug.Log("Moving player to portal '{0}' at position ({1}, {2}).".FormatInvariant(portalGameObject.name, portalGameObject.transform.position.x, portalGameObject.transform.position.y));
        mPlayerGameObject.transform.position = portalGameObject.transform.position;
        portal.EnableCooldown();
      }
    }

    /// <summary>
    /// Animation frames take priority over a static sprite, and a tile with neither gets no
    /// renderer. sortingIndex becomes the order within the named sorting layer.
    /// </summary>
    private static void SetupTileSprite(Tile tile, GameObject go, string sortingLayerName, int sortingIndex)
    {
      if (tile.AnimationFrames != null && tile.AnimationFrames.Count > 0)
        TiledAnimator.AddTileAnimator(go, tile.AnimationFrames, sortingLayerName, sortingIndex);
      else if (tile.Sprite != null)
      {
        var spriteRenderer = go.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = tile.Sprite;
        spriteRenderer.sortingLayerName = sortingLayerName;
        spriteRenderer.sortingOrder = sortingIndex;
      }
    }

    private const string c_backgroundSortingLayer = "Background";
    private const string c_environmentSortingLayer = "Environment";
    private const string c_playerSortingLayer = "Player";
    private const string c_foregroundSortingLayer = "Foreground";

    private const string c_environmentLayerName = "Environment";
    private const string c_physicsLayer = "Solids";

    private const string c_triggerNameProperty = "trigger_name";
    private const string c_exitDirectionProperty = "exit_direction";
    private const string c_destinationProperty = "destination";

    private const string c_backgroundsRootName = "Backgrounds";
    private const string c_collidersRootName = "Colliders";

    private Map mMap;
    private List<GameObject> mParallaxLayerGameObjects = new List<GameObject>();
    private CameraMovement mCameraMovement;
    private GameObject mMapGameObject;
    private GameObject mPlayerGameObject;
    private GameObject mScene;
  }
}
