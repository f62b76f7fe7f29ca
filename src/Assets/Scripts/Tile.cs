/*
 * Holds one map tile's position, sprite, collider, optional animation frames and custom string
 * properties, all set by the constructor. Outside code can only read them, and AnimationFrames
 * cannot be changed by subclasses either.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StarTaker
{
  public class Tile
  {
    public Tile(int x, int y, Sprite sprite, TileCollider collider, List<AnimationFrame> animationFrames, Dictionary<string, string> properties)
    {
      X = x;
      Y = y;
      Sprite = sprite;
      Collider = collider;
      AnimationFrames = animationFrames;
      Properties = properties;
    }

    public int X { get; protected set; }

    public int Y { get; protected set; }

    public Sprite Sprite { get; protected set; }

    public TileCollider Collider { get; protected set; }

    public Dictionary<string, string> Properties { get; protected set; }

    public List<AnimationFrame> AnimationFrames { get; private set; }
  }
}
