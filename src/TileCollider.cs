/*
 * Holds one collider shape of a tile: either a polygon given by points or a rectangle with
 * position, size and a property map. Type records which constructor ran; members for the other
 * shape keep their defaults, so Points is null for rectangles and Properties null for polygons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StarTaker
{
    public class TileCollider
    {
        public enum ColliderTriggerType
        {
            Ladder
        }

        public enum ColliderType
        {
            RectBlock,
            Polygon
        }

        public TileCollider(IEnumerable<Vector2> points)
        {
            Type = ColliderType.Polygon;
            // Enumerates the given sequence once into a new list.
            Points = points.ToList();
        }

        public TileCollider(float x, float y, float width, float height, Dictionary<string, string> properties)
        {
            Type = ColliderType.RectBlock;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Properties = properties;
        }

        public ColliderType Type { get; private set; }
        public List<Vector2> Points { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public Dictionary<string, string> Properties { get; private set; }
    }
}
