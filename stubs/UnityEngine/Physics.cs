// Stand-in for the Unity engine: plain 2D physics. Bodies fall, move along x then along y, and stop a small gap before
// any solid collider; after each step, touching pairs get their Enter and Exit messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CollisionDetectionMode2D
    {
        /// <summary>
        /// The enum has only Discrete, unlike Unity, which also has Continuous.
        /// </summary>
        Discrete
    }

    public class PhysicsMaterial2D : Object
    {
        /// <summary>
        /// Friction and bounciness are stored but never read by this stub's physics, so bodies just
        /// stop at colliders, unlike Unity, where the material makes them slide and bounce.
        /// </summary>
        public float friction { get; set; }
        public float bounciness { get; set; }
    }

    public class Rigidbody2D : Component
    {
        public float mass { get; set; } = 1.0f;
        /// <summary>
        /// Drag and angular drag are stored but never applied in this stub, unlike Unity, where
        /// linear drag slows the body each step.
        /// </summary>
        public float drag { get; set; }
        public float angularDrag { get; set; }
        public float gravityScale { get; set; } = 1.0f;
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public bool freezeRotation { get; set; }
        public Vector2 velocity { get; set; }

        public void AddForce(Vector2 force)
        {
            velocity = velocity + force * (Time.deltaTime / mass);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        /// <summary>The collider's paths in world space, filled by the even-odd rule.</summary>
        internal abstract Vector2[][] WorldPoints();
    }

    /// <summary>Placed at its object's position; scale is ignored.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal override Vector2[][] WorldPoints()
        {
            var centre = (Vector2)transform.position + offset;
            var half = size * 0.5f;
            return new[]
            {
                new[]
                {
                    new Vector2(centre.x - half.x, centre.y - half.y), new Vector2(centre.x + half.x, centre.y - half.y),
                    new Vector2(centre.x + half.x, centre.y + half.y), new Vector2(centre.x - half.x, centre.y + half.y),
                },
            };
        }
    }

    /// <summary>Its paths are filled by the even-odd rule, so a path inside another is a hole in it.</summary>
    public class PolygonCollider2D : Collider2D
    {
        private Vector2[][] m_paths = { new Vector2[0] };

        public Vector2[] points
        {
            get { return m_paths[0]; }
            set { m_paths[0] = value; }
        }

        public int pathCount
        {
            get { return m_paths.Length; }
            set { m_paths = Enumerable.Range(0, value).Select(index => index < m_paths.Length ? m_paths[index] : new Vector2[0]).ToArray(); }
        }

        public void SetPath(int index, Vector2[] points)
        {
            m_paths[index] = points;
        }

        internal override Vector2[][] WorldPoints()
        {
            // Only the object's position is added to the points, so rotation and scale are
            // ignored, unlike Unity, which also applies them.
            var position = (Vector2)transform.position;
            return m_paths.Select(path => path.Select(point => point + position).ToArray()).ToArray();
        }
    }

    /// <summary>
    /// The collision carries no data in this stub, unlike Unity, where it holds the other collider,
    /// the contact points and the relative velocity.
    /// </summary>
    public class Collision2D
    {
    }

    public struct RaycastHit2D
    {
        /// <summary>
        /// The hit holds only the collider in this stub, unlike Unity, where it also gives the
        /// point, normal, distance and fraction.
        /// </summary>
        public Collider2D collider { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>();

        public static int NameToLayer(string layerName)
        {
            // An unknown name is given the next free layer number from 8 up in this stub, unlike
            // Unity, which returns -1 for a layer that isn't defined.
            if (!s_layers.TryGetValue(layerName, out var layer))
            {
                s_layers[layerName] = layer = 8 + s_layers.Count;
            }

            return layer;
        }
    }

    public static class Physics2D
    {
        private const float c_gravity = -9.81f;
        private const float c_gap = 0.005f; ///< How far before a collider a move stops.
        private const float c_contactDistance = 0.02f; ///< Colliders closer than this are touching.
        private const float c_epsilon = 1e-4f;

        private static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>The first enabled collider on a layer in the mask that the segment crosses or starts in, triggers included.</summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var hit = new RaycastHit2D();
            var nearest = float.MaxValue;
            foreach (var collider in Colliders().Where(collider => (layerMask & (1 << collider.gameObject.layer)) != 0))
            {
                var polygon = collider.WorldPoints();
                var fraction = Inside(start, polygon) ? 0.0f : Edges(polygon).Select(edge => Crossing(start, end, edge.Item1, edge.Item2)).DefaultIfEmpty(float.MaxValue).Min();
                if (fraction < nearest)
                {
                    nearest = fraction;
                    hit.collider = collider;
                }
            }

            return hit;
        }

        internal static void Reset()
        {
            s_touching.Clear();
        }

        internal static void Step()
        {
            foreach (var body in Engine.Components().OfType<Rigidbody2D>().ToList())
            {
                body.velocity = body.velocity + new Vector2(0, c_gravity * body.gravityScale * Time.deltaTime);
                var solids = Colliders().Where(collider => !collider.isTrigger && collider.gameObject != body.gameObject).Select(collider => collider.WorldPoints()).ToList();
                Move(body, 0, solids);
                Move(body, 1, solids);
            }

            var touching = new HashSet<(Collider2D, Collider2D)>();
            foreach (var bodyCollider in BodyColliders())
            {
                var bounds = Bounds(bodyCollider.WorldPoints(), c_contactDistance);
                foreach (var other in Colliders().Where(other => other.gameObject != bodyCollider.gameObject && Overlaps(bounds, other.WorldPoints())))
                {
                    touching.Add((bodyCollider, other));
                }
            }

            var ended = s_touching.Where(pair => !touching.Contains(pair)).ToList();
            var started = touching.Where(pair => !s_touching.Contains(pair)).ToList();
            s_touching = touching;
            ended.ForEach(pair => SendContact(pair, "Exit"));
            started.ForEach(pair => SendContact(pair, "Enter"));
        }

        private static IEnumerable<Collider2D> Colliders()
        {
            return Engine.Components().OfType<Collider2D>().Where(collider => collider.enabled).ToList();
        }

        private static IEnumerable<Collider2D> BodyColliders()
        {
            return Colliders().Where(collider => collider.gameObject.GetComponent<Rigidbody2D>() != null).ToList();
        }

        private static void SendContact((Collider2D, Collider2D) pair, string phase)
        {
            var (a, b) = pair;
            if (a.isTrigger || b.isTrigger)
            {
                Engine.SendMessage(a.gameObject, "OnTrigger" + phase + "2D", b);
                Engine.SendMessage(b.gameObject, "OnTrigger" + phase + "2D", a);
            }
            else
            {
                Engine.SendMessage(a.gameObject, "OnCollision" + phase + "2D", new Collision2D());
                Engine.SendMessage(b.gameObject, "OnCollision" + phase + "2D", new Collision2D());
            }
        }

        /// <summary>Moves a body along one axis, stopping a small gap before the first solid collider in its way.</summary>
        private static void Move(Rigidbody2D body, int axis, List<Vector2[][]> solids)
        {
            var velocity = body.velocity;
            var delta = (axis == 0 ? velocity.x : velocity.y) * Time.deltaTime;
            if (delta == 0)
            {
                return;
            }

            var sign = Math.Sign(delta);
            var allowed = Math.Abs(delta);
            var blocked = false;
            foreach (var bodyCollider in body.gameObject.m_components.OfType<Collider2D>().Where(collider => collider.enabled && !collider.isTrigger))
            {
                var bounds = Bounds(bodyCollider.WorldPoints(), 0);
                foreach (var solid in solids.Where(solid => !Overlaps(bounds, solid)))
                {
                    var distance = Sweep(bounds, solid, axis, sign) - c_gap;
                    if (distance < allowed)
                    {
                        allowed = Math.Max(0, distance);
                        blocked = true;
                    }
                }
            }

            var position = body.transform.position;
            if (axis == 0)
            {
                position.x += sign * allowed;
                velocity.x = blocked ? 0 : velocity.x;
            }
            else
            {
                position.y += sign * allowed;
                velocity.y = blocked ? 0 : velocity.y;
            }

            body.transform.position = position;
            body.velocity = velocity;
        }

        /// <summary>
        ///     How far a box can go along an axis before it meets the polygon: where the polygon's vertices meet its
        ///     leading side, or its leading corners meet the polygon's edges.
        /// </summary>
        private static float Sweep(Rect box, Vector2[][] polygon, int axis, int sign)
        {
            Func<Vector2, Vector2> along = point => axis == 0 ? new Vector2(sign * point.x, point.y) : new Vector2(sign * point.y, point.x);
            var min = along(new Vector2(box.x, box.y));
            var max = along(new Vector2(box.x + box.width, box.y + box.height));
            var lead = Math.Max(min.x, max.x);
            var low = Math.Min(min.y, max.y);
            var high = Math.Max(min.y, max.y);
            var nearest = float.MaxValue;
            foreach (var (start, end) in Edges(polygon))
            {
                var a = along(start);
                var b = along(end);
                if (a.y > low && a.y < high && a.x >= lead - c_epsilon)
                {
                    nearest = Math.Min(nearest, a.x - lead);
                }

                foreach (var side in new[] { low, high })
                {
                    if ((a.y - side) * (b.y - side) < 0)
                    {
                        var x = a.x + (side - a.y) * (b.x - a.x) / (b.y - a.y);
                        if (x >= lead - c_epsilon)
                        {
                            nearest = Math.Min(nearest, x - lead);
                        }
                    }
                }
            }

            return nearest;
        }

        /// <summary>Whether the polygon reaches into the inside of the box.</summary>
        private static bool Overlaps(Rect box, Vector2[][] polygon)
        {
            return Edges(polygon).Any(edge => CrossesBox(edge.Item1, edge.Item2, box)) || Inside(new Vector2(box.x + box.width * 0.5f, box.y + box.height * 0.5f), polygon);
        }

        private static bool CrossesBox(Vector2 a, Vector2 b, Rect box)
        {
            float enter = 0, leave = 1;
            var tests = new[] { (a.x - b.x, a.x - box.x), (b.x - a.x, box.x + box.width - a.x), (a.y - b.y, a.y - box.y), (b.y - a.y, box.y + box.height - a.y) };
            foreach (var (direction, room) in tests)
            {
                if (direction == 0)
                {
                    if (room <= 0)
                    {
                        return false;
                    }
                }
                else if (direction < 0)
                {
                    enter = Math.Max(enter, room / direction);
                }
                else
                {
                    leave = Math.Min(leave, room / direction);
                }
            }

            return enter < leave;
        }

        private static bool Inside(Vector2 point, Vector2[][] polygon)
        {
            var inside = false;
            foreach (var (a, b) in Edges(polygon))
            {
                if ((a.y > point.y) != (b.y > point.y) && point.x < a.x + (point.y - a.y) * (b.x - a.x) / (b.y - a.y))
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        /// <summary>Where along the segment from p to q it crosses the edge from a to b, as a fraction; MaxValue if it doesn't.</summary>
        private static float Crossing(Vector2 p, Vector2 q, Vector2 a, Vector2 b)
        {
            var r = q - p;
            var s = b - a;
            var denominator = r.x * s.y - r.y * s.x;
            if (denominator == 0)
            {
                return float.MaxValue;
            }

            var t = ((a.x - p.x) * s.y - (a.y - p.y) * s.x) / denominator;
            var u = ((a.x - p.x) * r.y - (a.y - p.y) * r.x) / denominator;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1 ? t : float.MaxValue;
        }

        private static IEnumerable<(Vector2, Vector2)> Edges(Vector2[][] paths)
        {
            return paths.SelectMany(polygon => polygon.Select((point, index) => (point, polygon[(index + 1) % polygon.Length])));
        }

        private static Rect Bounds(Vector2[][] paths, float margin)
        {
            var points = paths.SelectMany(path => path).ToList();
            var minX = points.Min(point => point.x) - margin;
            var minY = points.Min(point => point.y) - margin;
            return new Rect(minX, minY, points.Max(point => point.x) + margin - minX, points.Max(point => point.y) + margin - minY);
        }
    }
}
