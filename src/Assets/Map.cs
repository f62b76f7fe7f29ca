/*
 * Builds an in-memory level from a Tiled TMX file in streaming assets: tile layers, parallax image
 * layers and map objects sorted into category lists. Load checks the file's version and
 * orientation and then calls the private constructor. The constructor reads map properties, turns
 * image layers into parallax layers, builds a table from global tile ID to sliced sprite and tile
 * data, converts each tile layer, and routes each object through AddMapObject. PixelsPerUnit has
 * to be set before any of this because its setter derives Scale, which every pixel-to-world
 * conversion uses. Y is flipped throughout, because Tiled counts rows down from the top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using TiledSharp;
using UnityEngine;

using StarTaker.Utility;

namespace StarTaker {

  public class Map {
    /// <summary>
    /// An object in a group with exactly this name goes to Animations, whatever its name prefix.
    /// </summary>
    private const string c_animationsGroup = "Animations";
    private const string c_backgroundMusicProperty = "background_music";
    private const string c_portalType = "Portal";

    /// <summary>
    /// Set only by the PixelsPerUnit setter as 1 / PixelsPerUnit, for example 0.0625 for 16-pixel
    /// tiles; multiplying a pixel value by it gives world units.
    /// </summary>
    private float m_scale;
    private int m_pixelsPerUnit;

    private List<TileLayer> m_layers = new List<TileLayer>();
    private List<ParallaxLayer> m_parallaxLayers = new List<ParallaxLayer>();
    /// <summary>
    /// Holds objects that fit no other category; no collection property exposes it, so GetObject is
    /// the only way to reach them.
    /// </summary>
    private List<MapObject> m_objects = new List<MapObject>();
    private List<MapObject> m_animations = new List<MapObject>();
    private List<MapObject> m_triggers = new List<MapObject>();
    private List<MapObject> m_targets = new List<MapObject>();
    private List<MapObject> m_portals = new List<MapObject>();
    private List<MapObject> m_movingObjects  = new List<MapObject>();

    /// <summary>
    /// The tile width becomes PixelsPerUnit, so one map tile is one world unit; square tiles are
    /// required because that single value serves as both width and height.
    /// </summary>
    private Map(string name, TmxMap tmx) {
      if (name.IsNullOrEmpty()) {
        throw new ArgumentException("Map name must not be null or empty.");
      }

      if (tmx.TileWidth != tmx.TileHeight) {
        throw new ArgumentException("Tile width must match tile height; non-square tiles are currently not supported.");
      }

      Width = tmx.Width;
      Height = tmx.Height;
      Name = name;
      // Must come before the image layers and LoadTileSetTiles, since both read Scale or
      // PixelsPerUnit.
      PixelsPerUnit = tmx.TileWidth;
      
      // Only the background music key is used; any other map property is just logged.
      foreach (KeyValuePair<string, string> keyAndValue in tmx.Properties) {
        if (keyAndValue.Key == c_backgroundMusicProperty) {
          BackgroundMusic = keyAndValue.Value;
        } else {
          Debug.LogWarning("Unrecognized property '({0} : {1})'.".FormatInvariant(keyAndValue.Key, keyAndValue.Value));
        }
      }
  
      foreach (var imageLayer in tmx.ImageLayers) {
        var path = imageLayer.Image.Source; 
        if (!File.Exists(path)) {
          throw new ArgumentException("Tileset layer image '{0}' does not exist on disk.".FormatInvariant(path));
        }
        
        Texture2D texture = Texture2DUtility.LoadTexture(path);
        if (texture == null) {
          throw new ArgumentException("Failed to load tileset texture from image '{0}'.".FormatInvariant(path));
        }
        
        if (!imageLayer.Image.Width.HasValue || !imageLayer.Image.Height.HasValue) {
          throw new ArgumentException("Tileset layer image '{0}' does not have an image width or height".FormatInvariant(imageLayer.Name));
        }
        
        // The pivot is Vector2.zero, the bottom-left corner, so the layer's position is its
        // lower-left edge.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, imageLayer.Image.Width.Value, imageLayer.Image.Height.Value), Vector2.zero, PixelsPerUnit);

        float offsetX = (float)(imageLayer.OffsetX * Scale) - SpriteManager.StandardPivot.x;
        float height = imageLayer.Image.Height.Value * Scale;
        // Converts Tiled's top-down offset into a bottom-up world Y. For example, with Height 20,
        // a 64-pixel image at 16 pixels per unit (height 4) and OffsetY 0, the result is 19 +
        // pivot.y - 4.
        float offsetY = (float)(Height - 1 + SpriteManager.StandardPivot.y - height - (imageLayer.OffsetY * Scale));
        
        float speed = 0f;
        string speedString;
        // Speed is optional; if it is missing or does not parse, speed stays 0 (TryParse writes 0
        // on failure), and ParallaxSystem then never moves the layer.
        if (imageLayer.Properties.TryGetValue("Speed", out speedString)) {
          float.TryParse(speedString, out speed);
        }

        m_parallaxLayers.Add(new ParallaxLayer(imageLayer.Name, sprite, offsetX, offsetY, speed));
      }
      
      var tileSetTiles = LoadTileSetTiles(tmx);
      foreach (var tmxLayer in tmx.Layers) {
        List<Tile> tiles = new List<Tile>();
        // Global ID 0 is Tiled's empty cell, so only filled cells become tiles.
        foreach (var tmxTile in tmxLayer.Tiles.Where(t => t.Gid != 0)) {
          // An unknown ID is logged and skipped rather than stopping the load.
          if (!tileSetTiles.ContainsKey(tmxTile.Gid)) {
            Debug.LogError("Failed to locate tileset tile with Global ID '{0}'.".FormatInvariant(tmxTile.Gid));
            continue;
          }
          
          var tilesetTile = tileSetTiles[tmxTile.Gid];
          // Each tile gets its own dictionary, so tiles that share a tileset entry do not share
          // property storage.
          Dictionary<string, string> properties = new Dictionary<string, string>();
          if (!tilesetTile.Properties.IsNullOrEmpty()) {
            foreach (var property in tilesetTile.Properties) {
              properties.Add(property.Key, property.Value);
            }
          }

          // Flips the row. With Height 20, TMX row 0 becomes y 19 and row 19 becomes y 0.
          tiles.Add(new Tile(tmxTile.X, Height - 1 - tmxTile.Y, tilesetTile.Sprite, tilesetTile.Collider, tilesetTile.AnimationFrames, properties));
        }

        m_layers.Add(new TileLayer(tmxLayer.Name, tiles));
      }
      
      // The warning fires whenever the count is not exactly one; every group is still processed
      // below.
      if (tmx.ObjectGroups.Count != 1) {
        Debug.LogWarning("Expecting a single object group, but multiple object groups were found.");
      }
      
      foreach (var objectGroup in tmx.ObjectGroups) {
        foreach (var obj in objectGroup.Objects) {
          if (obj.Tile != null) {
            // This lookup uses the dictionary indexer, which throws KeyNotFoundException for an
            // unknown global ID.
            var tilesetTile = tileSetTiles[obj.Tile.Gid];
            AddMapObject(obj, objectGroup.Name, tilesetTile);
          } else {
            AddMapObject(obj, objectGroup.Name, null);
          }
        }
      }
    }

    public string Name { get; private set; }
    public int Width { get; private set; }
    public int Height { get; private set; }
    public string BackgroundMusic { get; private set; }

    public float Scale {
      get { return m_scale; }
    }

    public int PixelsPerUnit {
      get { return m_pixelsPerUnit; }
      // Recomputes Scale on every set; a value of 0 makes Scale positive infinity.
      set {
        m_pixelsPerUnit = value;
        m_scale = 1f / m_pixelsPerUnit;
      }
    }

    /// <summary>
    /// Each access wraps the live list, so callers see later changes but cannot add or remove
    /// entries.
    /// </summary>
    public ReadOnlyCollection<TileLayer> Layers {
      get {
        return m_layers.AsReadOnly();
      }
    }

    public ReadOnlyCollection<ParallaxLayer> ParallaxLayers {
      get {
        return m_parallaxLayers.AsReadOnly();
      }
    }
    
    public ReadOnlyCollection<MapObject> Animations {
      get {
        return m_animations.AsReadOnly();
      }
    }
    
    public ReadOnlyCollection<MapObject> Triggers {
      get {
        return m_triggers.AsReadOnly();
      }
    }
    
    public ReadOnlyCollection<MapObject> Targets {
      get {
        return m_targets.AsReadOnly();
      }
    }
    
    public ReadOnlyCollection<MapObject> MovingObjects {
      get {
        return m_movingObjects.AsReadOnly();
      }
    }
    
    public ReadOnlyCollection<MapObject> Portals {
      get {
        return m_portals.AsReadOnly();
      }
    }

    public Portal ActivePortal { get; set; }
    public Ladder ActiveLadder { get; set; }

    /// <summary>
    /// The path is relative to streamingAssetsPath. A TMX parse failure is logged and returns null,
    /// while a wrong version or orientation throws. The map name is the file name without its
    /// extension, so "Levels/cave.tmx" gives "cave".
    /// </summary>
    public static Map Load(string resourcePath) {
      string filename = Path.Combine(Application.streamingAssetsPath, resourcePath);
      
      TmxMap tmx = null;
      try {
        tmx = new TmxMap(filename);    
      } catch (Exception error) {
        Debug.LogError("Failed to load TMX file with error: '{0}'".FormatInvariant(error.Message));
        return null;
      }
  
      if (tmx.Version != "1.0") {
        throw new ArgumentException("Expected version to be '1.0', but was '{0}'.".FormatInvariant(tmx.Version));
      }

      if (tmx.Orientation != OrientationType.Orthogonal) {
        throw new ArgumentException("Orientation type must be orthoganal, but was '{0}'.".FormatInvariant(tmx.Orientation.ToString()));
      }

      var name = Path.GetFileNameWithoutExtension(resourcePath);
      return new Map(name, tmx);
    }
    
    /// <summary>
    /// Returns the first portal with that exact full name, or null if none matches.
    /// </summary>
    public MapObject GetPortal(string name) {
      return m_portals.Find(obj => obj.Name == name);
    }

    public MapObject GetObject(string name) {
      return m_objects.Find(obj => obj.Name == name);
    }

    /// <summary>
    /// Converts pixel positions to whole tiles and flips Y. With Height 20, 16 pixels per unit and
    /// Y 64, y = 20 - 4 = 16. The int casts truncate, so fractional tile positions are dropped.
    /// </summary>
    private void AddMapObject(TmxObject tmxObject, string objectGroupName, TileSetTile tile) {
      int x = (int)(tmxObject.X * Scale);
      int y = Height - (int)(tmxObject.Y * Scale);

      var animationFrames = (tile == null) ? null : tile.AnimationFrames;
      var sprite = (tile == null) ? null : tile.Sprite;
      var collider = (tile == null) ? null : tile.Collider;
      
      // Only the text before the first underscore picks the category, so "Trigger_2" counts as
      // Trigger; the full name is still stored on the object.
      var name = tmxObject.Name.Split('_')[0];
      // Order of precedence: the Animations group first, then a name prefix that exactly matches
      // an ObjectType member (case-sensitive), then the Portal type, and everything else last.
      if (objectGroupName == c_animationsGroup) {
        m_animations.Add(new MapObject(tmxObject.Id, tmxObject.Name, x, y, sprite, collider, animationFrames, tmxObject.Type, tmxObject.Properties));
      } else if (Enum.IsDefined(typeof(MapObject.ObjectType), name)) {
        switch((MapObject.ObjectType)Enum.Parse(typeof(MapObject.ObjectType), name)) {
          case MapObject.ObjectType.Trigger:
            m_triggers.Add(new MapObject(tmxObject.Id, tmxObject.Name, x, y, sprite, collider, animationFrames, tmxObject.Type, tmxObject.Properties));
            break;
          case MapObject.ObjectType.Target:
            m_targets.Add(new MapObject(tmxObject.Id, tmxObject.Name, x, y, sprite, collider, animationFrames, tmxObject.Type, tmxObject.Properties));
            break;
          case MapObject.ObjectType.Moving:            
            m_movingObjects.Add(new MapObject(tmxObject.Id, tmxObject.Name, x, y, sprite, collider, animationFrames, tmxObject.Type, tmxObject.Properties));
            break;
        }
      } else if (tmxObject.Type == c_portalType) {
        m_portals.Add(new MapObject(tmxObject.Id, tmxObject.Name, x, y, sprite, collider, animationFrames, tmxObject.Type, tmxObject.Properties));
      } else {
        m_objects.Add(new MapObject(tmxObject.Id, tmxObject.Name, x, y, sprite, collider, animationFrames, tmxObject.Type, tmxObject.Properties));
      }
    }
    
    /// <summary>
    /// Returns one entry per global ID. Each tileset image is sliced into sprites with IDs numbered
    /// up from FirstGid, and then a second pass attaches animation, collider and property data to
    /// the tiles that have it.
    /// </summary>
    private Dictionary<int, TileSetTile> LoadTileSetTiles(TmxMap tmx) {
      var tileSetTiles = new Dictionary<int, TileSetTile>();
      foreach (var tmxTileSet in tmx.Tilesets) {
        // Every tileset must use the map's tile size, because slicing and Scale assume one shared
        // PixelsPerUnit.
        if (PixelsPerUnit != tmxTileSet.TileWidth) {
          throw new ArgumentException("Map tile dimension ({0}) does not match tileset width ({1}).".FormatInvariant(PixelsPerUnit, tmxTileSet.TileWidth));
        }

        if (PixelsPerUnit != tmxTileSet.TileHeight) {
          throw new ArgumentException("Map tile dimension ({0}) does not match tileset height ({1}).".FormatInvariant(PixelsPerUnit, tmxTileSet.TileHeight));
        }

        var path = tmxTileSet.Image.Source;
        if (!File.Exists(path)) {
          throw new ArgumentException("Tileset texture image '{0}' does not exist on disk.".FormatInvariant(path));
        }

        // The image is loaded twice: first to learn its size, then into an RGBA32 texture with no
        // mipmaps and linear color space. Point filtering stops neighbouring tiles from bleeding
        // into each other. The texture used only for sizing is destroyed.
        var texture = new Texture2D(0, 0);
        try {
          var data = File.ReadAllBytes(path);
          texture.LoadImage(data);

          var sizeTexture = texture;
          texture = new Texture2D(sizeTexture.width, sizeTexture.height, TextureFormat.RGBA32, false, true);
          UnityEngine.Object.Destroy(sizeTexture);
          texture.filterMode = FilterMode.Point;
          texture.LoadImage(data);
        }
        catch (Exception e) {
          throw new ArgumentException("Failed to load tileset texture from image '{0}' with error '{1}'.".FormatInvariant(path, e.Message));
        }

        if (tmxTileSet.Margin != 0) {
          Debug.LogWarning("Tileset margin is non-zero, but is currently unsupported. Tileset may not load correctly.");
        }

        int gid = tmxTileSet.FirstGid;
        // The stride is tile size plus spacing. With 16 pixels per unit, spacing 2 and a
        // 180-pixel-wide image, there are 180 / 18 = 10 columns; integer division drops any
        // partial tile.
        int pixelsPerUnitWithSpacing = PixelsPerUnit + tmxTileSet.Spacing;
        int textureWidthInTiles = texture.width / pixelsPerUnitWithSpacing;
        int textureHeightInTiles = texture.height / pixelsPerUnitWithSpacing;

        // Unity's texture Y starts at the bottom, so rows run from the top down, and FirstGid
        // lands on the top-left tile as in Tiled's numbering. For example, with 10 rows, the first
        // rect has y = 9 * 18 + 2 = 164.
        for (int row = textureHeightInTiles - 1; row >= 0; --row) {
          for (int col = 0; col < textureWidthInTiles; col++) {
            float x = col * pixelsPerUnitWithSpacing;
            float y = (row * pixelsPerUnitWithSpacing) + tmxTileSet.Spacing;
            tileSetTiles.Add(gid++, new TileSetTile(Sprite.Create(texture, new Rect(x, y, PixelsPerUnit, PixelsPerUnit), SpriteManager.StandardPivot, PixelsPerUnit)));
          }
        }

        // Only tiles carrying extra data appear here; their local Id plus FirstGid gives the
        // global ID.
        foreach (var tmxTile in tmxTileSet.Tiles.Values) {
          int gidOfTileWithData = tmxTileSet.FirstGid + tmxTile.Id;
          
          if (!tileSetTiles.ContainsKey(gidOfTileWithData)) {
            Debug.LogWarning("Failed to find tileset tile with ID '{0}' when loading tileset tile objects and properties; skipping tile.".FormatInvariant(gidOfTileWithData));
            continue;
          }
          
          if (tmxTile.AnimationFrames.Count > 0) {
            List<AnimationFrame> animationFrames = new List<AnimationFrame>();
            foreach (var animationFrame in tmxTile.AnimationFrames) {
              // Frame IDs are local to the tileset, so they are shifted by FirstGid to reach the
              // sprite built above.
              animationFrames.Add(new AnimationFrame(tileSetTiles[animationFrame.Id + tmxTileSet.FirstGid].Sprite, animationFrame.Duration));
            }
            tileSetTiles[gidOfTileWithData].AnimationFrames = animationFrames;
          }

          TileCollider collider = null;
          // A collider is built only when there is exactly one group with exactly one object;
          // otherwise it stays null.
          if (tmxTile.ObjectGroups.Count == 1 && tmxTile.ObjectGroups[0].Objects.Count == 1) {
            var objectGroup = tmxTile.ObjectGroups[0];
            var obj = objectGroup.Objects[0];
            if (obj.ObjectType == TmxObjectType.Polygon) {
              // Polygon points are offset by the object's origin and scaled to world units, while
              // a Basic box has its Y negated instead.
              collider = new TileCollider(obj.Points.Select(tmxPoint => new Vector2((float)(obj.X + tmxPoint.X) * Scale, (float)(obj.Y + tmxPoint.Y) * Scale)));
            } else if (obj.ObjectType == TmxObjectType.Basic) {
              collider = new TileCollider(((float)obj.X * Scale), ((float)(-obj.Y) * Scale), ((float)obj.Width * Scale), ((float)obj.Height * Scale), objectGroup.Properties);
            } else {
              Debug.LogWarning("Found tile collider object of type '{0}', which is unsupported (only Basic and Polygon are supported).".FormatInvariant(obj.ObjectType.ToString()));
            }            
          }
          
          tileSetTiles[gidOfTileWithData].Collider = collider;
          // This stores the tileset's dictionary itself; the constructor copies it for each placed
          // tile.
          tileSetTiles[gidOfTileWithData].Properties = tmxTile.Properties;
        }
      }
      
      return tileSetTiles;
    }

    /// <summary>
    /// Strips the "tmxDirectory/../../Resources/" prefix and the extension. With directory "D",
    /// "D/../../Resources/Sprites/hero.png" gives "Sprites/hero". If the prefix does not match, it
    /// warns and returns the input unchanged.
    /// </summary>
    private string GetResourcePath(string tmxDirectory, string tmxFullResourcePath) {
      string basePath = tmxDirectory + Path.DirectorySeparatorChar + "../../Resources/";
      string resourcePath = tmxFullResourcePath;
      if (resourcePath.StartsWith(basePath)) {
        resourcePath = resourcePath.Substring(basePath.Length);
        var extension = Path.GetExtension(resourcePath);
        if (extension != null) {
          resourcePath = resourcePath.Substring(0, resourcePath.LastIndexOf(extension));
        }

        return resourcePath;
      }

      Debug.LogWarning("Expected TMX resource file path '{0}' to be full path beginning with the TMX directory '{1}'.".FormatInvariant(tmxFullResourcePath, tmxDirectory));
      return tmxFullResourcePath;
    }

    /// <summary>
    /// Mutable record for one global ID. The sprite is fixed when slicing, and the other members
    /// are filled in by the second pass of LoadTileSetTiles.
    /// </summary>
    private class TileSetTile {
      public TileSetTile(Sprite sprite) {
        Sprite = sprite;
      }

      public Sprite Sprite { get; private set; }
      public TileCollider Collider { get; set; }
      public List<AnimationFrame> AnimationFrames { get; set; }
      public Dictionary<string, string> Properties { get; set; }
    }
  }
}
