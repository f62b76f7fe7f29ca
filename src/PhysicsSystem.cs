using System;
using System.Collections.Generic;
using System.Linq;

using ClipperLib;
using TiledSharp;
using UnityEngine;

using StarTaker.Utility;

namespace StarTaker
{
    /// <summary>
    ///     Collision detection and physics simulators.
    ///     
    ///     As actors (players, enemies) move in and around the map, this class handles the 
    ///     physics simulation and collision detection. Since some of this requires interaction
    ///     with the unity engine components (<see cref="Rigidbody2D"/>, <see cref="Collider2D"/>),
    ///     we have to interact with these components on each present map.
    ///     
    ///     However, we can abstract away the actual content of each map. If we have a path which
    ///     represents the merged collider for the entire map, we can simply use Unity's components
    ///     to check for collisions, and send change requests to the components on the appropriate
    ///     actor.
    ///     
    ///     To build the merged collider, we use the <see cref="Clipper"/> library to perform a
    ///     polygon union of the colliders of all of the map's tiles.
    /// </summary>
    public class PhysicsSystem
    {
        private const float c_groundCheckOffset = 0.6f;
        private const float c_gravityScale = 2.0f;
        private const string c_physicsLayer = "Solids";

        private const float c_scaleFactor = 100.0f; ///< Working with floats is not good for determinism + combining polygons.
        private const float c_scaleDivisor = 1.0f / c_scaleFactor; ///< Undo the scaling.

        /// <summary>
        ///     Physics and colliders for handling the player's actions.
        /// </summary>
        private Rigidbody2D m_playerRigidBody;
        private bool m_playerJumped; ///< Ensures that the player is only updated once per frame.

        private Player m_player;
        private GameObject m_playerGameObject;
        private BoxCollider2D m_playerCollider;
        private float m_halfPlayerWidth;

        /// <summary>
        ///     Private constructor; use <see cref="Create"/> instead.
        /// </summary>
        private PhysicsSystem()
        {
        }

        /// <summary>
        ///     Create a new physics system.
        /// </summary>
        /// <returns>
        ///     Reference to a new physics system.
        /// </returns>
        public static PhysicsSystem Create()
        {
            return new PhysicsSystem();
        }

        /// <summary>
        ///     Setup a player's physics.
        /// </summary>
        /// <param name="player">
        ///     Player reference.
        /// </param>
        /// <param name="gameObject">
        ///     Unity game object representing the player.
        /// </param>
        public void Setup(Player player, GameObject gameObject)
        {
            if (m_player != null)
            {
                throw new ArgumentException("Player's physics have already been initialized!");
            }

            m_player = player;
            m_player.JumpStarted += OnPlayerJumped;

            m_playerGameObject = gameObject;
            m_playerCollider = m_playerGameObject.AddComponent<BoxCollider2D>();
            m_playerCollider.offset = new Vector2(-0.05591215f, -0.03246509f);
            m_playerCollider.size = new Vector2(0.4985943f, 0.9350698f);

            m_playerCollider.sharedMaterial = new PhysicsMaterial2D();
            m_playerCollider.sharedMaterial.friction = 0.0f;
            m_playerCollider.sharedMaterial.bounciness = 0.0f;

            m_halfPlayerWidth = m_playerCollider.size.x * 0.5f;

            m_playerRigidBody = m_playerGameObject.AddComponent<Rigidbody2D>();
            m_playerRigidBody.mass = 2.0f;
            m_playerRigidBody.drag = 0.0f;
            m_playerRigidBody.angularDrag = 1.0f;
            m_playerRigidBody.gravityScale = c_gravityScale;
            m_playerRigidBody.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
            m_playerRigidBody.freezeRotation = true;
        }

        /// <summary>
        ///     Create collider components on a map.
        ///     
        ///     This method enumerates tile list of the given map's tile layer, computes polygon paths for
        ///     each of them from their dimensions and then using Clipper produces a (hopefully) reduced
        ///     set of polygon paths to compute collisions with.
        /// </summary>
        /// <param name="map">
        ///     Reference to the map.
        /// </param>
        /// <param name="layer">
        ///     Reference to the map's tile layer.
        /// </param>
        /// <param name="collidersRoot">
        ///     Root GameObject containing all of the map's tile colliders.
        /// </param>
        public void SetupMapTileColliders(Map map, TileLayer layer, GameObject collidersRoot)
        {
            var colliderPaths = new List<List<IntPoint>>();
            var triggerPaths = new List<List<IntPoint>>();
            foreach (var tile in layer.Tiles)
            {
                var colliderPath = GetMapTileColliderPath(tile);
                if (colliderPath != null)
                {
                    // Collider with trigger
                    if (tile.Collider != null && tile.Collider.Properties != null && tile.Collider.Properties.Count > 0)
                    {
                        string triggerType;
                        if (tile.Collider.Properties.TryGetValue("trigger_type", out triggerType) && Enum.IsDefined(typeof(TileCollider.ColliderTriggerType), triggerType))
                        {
                            var value = (TileCollider.ColliderTriggerType) Enum.Parse(typeof(TileCollider.ColliderTriggerType), triggerType);
                            switch (value)
                            {
                                case TileCollider.ColliderTriggerType.Ladder:
                                    triggerPaths.Add(colliderPath);
                                    break;
                            }
                        }
                        else
                        {
                            continue; // ignore
                        }
                    }
                    else
                    {
                        colliderPaths.Add(colliderPath);
                    }
                }
            }

            var clipper = new ClipperLib.Clipper();
            var clipped = new PolyTree();

            clipper.AddPaths(colliderPaths, PolyType.ptSubject, true);
            clipper.Execute(ClipType.ctUnion, clipped);
            CreateCollidersFromPaths(map, clipped, collidersRoot, null);

            clipper.Clear();
            clipped.Clear();

            clipper.AddPaths(triggerPaths, PolyType.ptSubject, true);
            clipper.Execute(ClipType.ctUnion, clipped);
            Action<GameObject> createComponentForTrigger = (GameObject go) =>
            {
                Ladder.Create(go, map);
            };
            CreateCollidersFromPaths(map, clipped, collidersRoot, createComponentForTrigger);
        }

        /// <summary>
        ///     Given a tree of paths, create a PolygonCollider2D component for each outer path, with its holes, on
        ///     a game object in the map's collider game object root.
        /// </summary>
        /// <param name="map">
        ///     Reference to the parent map.
        /// </param>
        /// <param name="paths">
        ///     Tree of paths to create components from.
        /// </param>
        /// <param name="collidersRoot">
        ///     Root for all colliders.
        /// </param>
        /// <param name="createTriggerColliderComponent">
        ///     Action to perform on the GameObject.
        /// </param>
        private void CreateCollidersFromPaths(Map map, PolyTree paths, GameObject collidersRoot, Action<GameObject> createTriggerColliderComponent)
        {
            int i = 0;
            for (var path = paths.GetFirst(); path != null; path = path.GetNext())
            {
                if (path.IsHole)
                {
                    continue;
                }

                var go = new GameObject("Collider_{0}".FormatInvariant(i));
                go.transform.SetParent(collidersRoot.transform);
                go.layer = LayerMask.NameToLayer(c_physicsLayer);
                var collider = go.AddComponent<PolygonCollider2D>();
                collider.points = path.Contour.Select(CreateVectorFromScaledPoint).ToArray();
                collider.pathCount = 1 + path.ChildCount;
                for (int hole = 0; hole < path.ChildCount; ++hole)
                {
                    collider.SetPath(1 + hole, path.Childs[hole].Contour.Select(CreateVectorFromScaledPoint).ToArray());
                }

                if (createTriggerColliderComponent != null)
                {
                    collider.isTrigger = true;
                    createTriggerColliderComponent(go);
                }

                i += 1;
            }
        }

        /// <summary>
        ///     Set up a tile collider for an object with the given tile and GameObject.
        /// </summary>
        /// <param name="tile">
        ///     Reference to the object's respective tile.
        /// </param>
        /// <param name="go">
        ///     Reference to the object's representative GameObject.
        /// </param>
        /// <param name="isTriggerCollider">
        ///     Whether or not to tag the collider as a trigger.
        /// </param>
        public void SetupObjectTileCollider(Tile tile, GameObject go, bool isTriggerCollider = false)
        {
            if (tile.Collider == null)
            {
                Debug.LogError("Expecting a tile with a valid collider for object '{0}'.".FormatInvariant(go.name));
                return;
            }

            go.layer = LayerMask.NameToLayer(c_physicsLayer);

            if (tile.Collider.Type == TileCollider.ColliderType.RectBlock)
            {
                var collider = go.AddComponent<BoxCollider2D>();
                collider.size = new Vector2(tile.Collider.Width, tile.Collider.Height);
                if (isTriggerCollider)
                {
                    collider.isTrigger = true;
                }

                float offsetX = tile.Collider.X - 0.5f + 0.5f * tile.Collider.Width;
                float offsetY = tile.Collider.Y + 0.5f - 0.5f * tile.Collider.Height;
                if (offsetX != 0.0f || offsetY != 0.0f)
                {
                    collider.offset = new Vector2(offsetX, offsetY);
                }
            }
            else if (tile.Collider.Type == TileCollider.ColliderType.Polygon)
            {
                var collider = go.AddComponent<PolygonCollider2D>();
                collider.points = tile.Collider.Points.Select((point) =>
                {
                    return new Vector2(point.x - 0.5f, 0.5f - point.y);
                }
                ).ToArray();
                if (isTriggerCollider)
                {
                    collider.isTrigger = true;
                }
            }
        }

        /// <summary>
        ///     Determine if the player can jump.
        /// </summary>
        /// <returns>
        ///     <c>True</c> if the player can jump.
        /// </returns>
        public bool PlayerCanJump()
        {
            if (m_player.ClimbingLadder)
            {
                return true;
            }

            return PlayerIsOnFloor();
        }

        /// <summary>
        ///     Determine if the player's collider is on the map's ground.
        /// </summary>
        /// <returns>
        ///     <c>True</c> if the player is on the map's ground.
        /// </returns>
        public bool PlayerIsOnFloor()
        {
            var target = new Vector3(m_playerGameObject.transform.position.x, m_playerGameObject.transform.position.y - c_groundCheckOffset, m_playerGameObject.transform.position.z);
            var hit = Physics2D.Linecast(m_playerGameObject.transform.position, target, 1 << LayerMask.NameToLayer(c_physicsLayer));
            if (hit)
            {
                return true;
            }

            var target2 = new Vector3(m_playerGameObject.transform.position.x - m_halfPlayerWidth, m_playerGameObject.transform.position.y - c_groundCheckOffset, m_playerGameObject.transform.position.z);
            hit = Physics2D.Linecast(m_playerGameObject.transform.position, target2, 1 << LayerMask.NameToLayer(c_physicsLayer));
            if (hit)
            {
                return true;
            }

            var target3 = new Vector3(m_playerGameObject.transform.position.x + m_halfPlayerWidth, m_playerGameObject.transform.position.y - c_groundCheckOffset, m_playerGameObject.transform.position.z);
            hit = Physics2D.Linecast(m_playerGameObject.transform.position, target3, 1 << LayerMask.NameToLayer(c_physicsLayer));            
            return hit;
        }

        public void Update()
        {
            m_playerRigidBody.gravityScale = m_player.ClimbingLadder ? 0.0f : c_gravityScale;

            if (m_player.ClimbingLadder)
            {
                var currentXVelocity = PlayerIsOnFloor() ? m_playerRigidBody.velocity.x : 0.0f;
                m_playerRigidBody.velocity = new Vector2(currentXVelocity, GetClimbFactor() * m_player.ClimbSpeed);
            }

            if (!m_player.ClimbingLadder || PlayerIsOnFloor())
            {
                m_playerRigidBody.AddForce(Vector2.right * GetHorizontalMovementFactor() * m_player.MoveForce);

                // Decelerate
                if (m_player.Movement == Player.PlayerMovement.None)
                {
                    const float deaccelerationFactor = 1.0f;
                    var newX = (m_playerRigidBody.velocity.x) * (1.0f - deaccelerationFactor);
                    m_playerRigidBody.velocity = new Vector2(newX, m_playerRigidBody.velocity.y);
                }

                if (Mathf.Abs(m_playerRigidBody.velocity.x) > m_player.MaxSpeed)
                {
                    m_playerRigidBody.velocity = new Vector2(Mathf.Sign(m_playerRigidBody.velocity.x) * m_player.MaxSpeed, m_playerRigidBody.velocity.y);
                }
            }

            if (m_playerJumped)
            {
                m_player.ClimbingLadder = false;
                m_playerRigidBody.AddForce(new Vector2(0.0f, m_player.JumpForce));
                m_playerJumped = false;
            }
        }

        private void OnPlayerJumped(object sender, EventArgs args)
        {
            m_playerJumped = true;
        }

        /// <summary>
        ///     Calculate the movement factor the player's horizontal movement, based on the
        ///     player's movement enum value.
        /// </summary>
        /// <returns>
        ///     Factor; can be -1, 0, or 1.
        /// </returns>
        private float GetHorizontalMovementFactor()
        {
            switch (m_player.Movement)
            {
                case Player.PlayerMovement.Left:
                    return -1.0f;
                case Player.PlayerMovement.Right:
                    return 1.0f;
                case Player.PlayerMovement.None:
                default:
                    return 0.0f;
            }
        }

        private float GetClimbFactor()
        {
            switch (m_player.Movement)
            {
                case Player.PlayerMovement.ClimbUp:
                    return 1.0f;
                case Player.PlayerMovement.ClimbDown:
                    return -1.0f;
                case Player.PlayerMovement.Left:
                case Player.PlayerMovement.Right:
                case Player.PlayerMovement.None:
                default:
                    return 0.0f;
            }
        }

        private static IntPoint CreateScaledPoint(float x, float y)
        {
            return new IntPoint((int) (c_scaleFactor * (x - 0.5f)), (int) (c_scaleFactor * (y - 0.5f)));
        }

        private static Vector2 CreateVectorFromScaledPoint(IntPoint point)
        {
            return new Vector2(point.X * c_scaleDivisor, point.Y * c_scaleDivisor);
        }

        /// <summary>
        ///     Given a Tiled tile, create a path from the top left point of the tile to the
        ///     bottom right.
        /// </summary>
        /// <param name="tile">
        ///     Tiled tile to create path from.
        /// </param>
        /// <returns>
        ///     List of scaled points that represents the tile collider's bounds, or <c>null</c>
        ///     if the tile has no supported collider.
        /// </returns>
        private static List<IntPoint> GetMapTileColliderPath(Tile tile)
        {
            if (tile.Collider == null)
            {
                return null;
            }

            switch (tile.Collider.Type)
            {
                case TileCollider.ColliderType.RectBlock:
                    return new List<IntPoint>
                    {
                        CreateScaledPoint(tile.X + tile.Collider.X, tile.Y + 1.0f + tile.Collider.Y),
                        CreateScaledPoint(tile.X + tile.Collider.X, tile.Y + 1.0f + tile.Collider.Y - tile.Collider.Height),
                        CreateScaledPoint(tile.X + tile.Collider.X + tile.Collider.Width, tile.Y + 1.0f + tile.Collider.Y - tile.Collider.Height),
                        CreateScaledPoint(tile.X + tile.Collider.X + tile.Collider.Width, tile.Y + 1.0f + tile.Collider.Y),
                    };
                case TileCollider.ColliderType.Polygon:
                    return tile.Collider.Points.Select(point => CreateScaledPoint(tile.X + point.x, tile.Y + 1.0f - point.y)).ToList();
                default:
                    break;
            }

            return null;
        }
    }
}
