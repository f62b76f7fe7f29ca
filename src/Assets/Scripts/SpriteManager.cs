/*
 * Singleton created when the type is first used. It loads every sprite under the Resources path
 * Sprites/ into a table keyed by name, and GetSprite returns null for unknown names. Two sprites
 * sharing a name make Add throw during that initialization.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StarTaker
{
  public class SpriteManager
  {
    public static SpriteManager Instance
    {
      get { return m_instance; }
    }

    public Sprite GetSprite(string name)
    {
      if (!m_sprites.ContainsKey(name))
        return null;

      return m_sprites[name];
    }

    public static readonly Vector2 StandardPivot = new Vector2(0.5f, 0.5f);

    private SpriteManager()
    {
      var sprites = Resources.LoadAll<Sprite>(c_spritePath);
      foreach (var sprite in sprites)
        m_sprites.Add(sprite.name, sprite);
    }

    private Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

    private static string c_spritePath = "Sprites/";

    private static SpriteManager m_instance = new SpriteManager();
  }
}
