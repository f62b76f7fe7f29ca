/*
 * A placed map object: a Tile that also carries its TMX object ID, full name and type string, and
 * which Map sorts into category lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StarTaker {

  public class MapObject : Tile {

    public MapObject(int id, string name, int x, int y, Sprite sprite, TileCollider collider, List<AnimationFrame> animationFrames, string type, Dictionary<string, string> properties) : base(x, y, sprite, collider, animationFrames, properties) {
      Id = id;
      Name = name;
      Type = type;
    }

    public int Id { get; private set; }
    public string Name { get; private set; }
    public string Type { get; private set; }
    public Type ComponentType { get; protected set; }

    /// <summary>
    /// Map uses Enum.IsDefined on the name prefix before the first underscore, so member names must
    /// match that prefix exactly.
    /// </summary>
    public enum ObjectType {
      Trigger,
      Target,
      Moving
    }

    public enum TargetType {
      OnOff
    }

    public enum TriggerType {
      Lever,
      PressurePad
    }
  }
}
