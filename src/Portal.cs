using System;
using System.Timers;

using UnityEngine;

using StarTaker.Utility;

namespace StarTaker
{
    /// <summary>
    ///     Portal for jumping between levels or sections of a level.
    /// </summary>
    public class Portal : MonoBehaviour
    {
        public enum PortalExitDirection
        {
            Left = 0,
            Right,
            Up,
            Down,
        }

        public PortalExitDirection ExitDirection { get; private set; } ///< Direction the player will exit to; ignored for input portals.

        public string DestinationPortal { get; private set; } ///< Which portal this portal's destination is for.

        /// <summary>
        ///     Create a new Portal component on the given game object.
        /// </summary>
        /// <param name="gameObject">
        ///     GameObject to add Portal component to.
        /// </param>
        /// <param name="map">
        ///     Reference to the parent map.
        /// </param>
        /// <param name="exitDirection">
        ///     Direction the player will exit to; for input portals, this is ignored.
        /// </param>
        /// <param name="destination">
        ///     Level file and name of the portal the player will jump to, separated
        ///     by '#'.
        /// </param>
        public static Portal Create(GameObject gameObject, Map map, string exitDirection, string destination)
        {
            if (map == null)
            {
                Debug.LogError("Portal's map must not be null.");
                return null;
            }

            var direction = PortalExitDirection.Left;
            try
            {
                // Parse is case-sensitive, so "left" fails. A null exitDirection throws
                // ArgumentNullException, which derives from ArgumentException and is caught here
                // too.
                direction = (PortalExitDirection) Enum.Parse(typeof(PortalExitDirection), exitDirection);
            }
            catch (ArgumentException)
            {
                Debug.LogError("The given exit direction ('{0}') is not a valid direction (must be one of 'Left', 'Right', 'Up', 'Down').".FormatInvariant(exitDirection));
                return null;
            }

            // Splits at the first '#', so the portal name may itself contain '#':
            // "forest.lvl#gate#2" gives level "forest.lvl" and portal "gate#2".
            var separatorIndex = destination.IndexOf(c_destinationSeparator);
            if (separatorIndex == -1)
            {
                Debug.LogError("Portal destination must be comprised of a level file and a portal name separated by '{0}'; destination '{1}' is invalid.".FormatInvariant(c_destinationSeparator, destination));
                return null;
            }

            // All checks happen before this call, so a rejected portal adds no component to
            // gameObject.
            var portal = gameObject.AddComponent<Portal>();
            portal.m_map = map;
            portal.ExitDirection = direction;
            portal.m_destinationLevelFile = destination.Substring(0, separatorIndex);
            portal.DestinationPortal = destination.Substring(separatorIndex + 1);
            return portal;
        }

        public void Activate()
        {
            if (!m_isActive)
            {
                Debug.LogWarning("Attempting to activate an inactive portal (player is not in the portal's range).");
                return;
            }

            // The timer runs only for c_cooldownTime after EnableCooldown; until it elapses,
            // activation is silently dropped.
            if (m_cooldown.Enabled)
            {
                return;
            }

            Game.Instance.LoadLevel(m_destinationLevelFile, DestinationPortal);
        }

        public void EnableCooldown()
        {
            m_cooldown.Start();
        }

        private Portal()
        {
            // With AutoReset off the timer elapses once and disables itself, so each
            // EnableCooldown opens a single cooldown window.
            m_cooldown.AutoReset = false;
            m_cooldown.Enabled = false;
        }

        private void OnTriggerEnter2D()
        {
            m_isActive = true;
            // The portal entered last becomes the map's active portal.
            m_map.ActivePortal = this;
        }

        private void OnTriggerExit2D()
        {
            m_isActive = false;
            // Only clear the map's portal if it is still this one, so leaving an overlapping
            // portal does not unset one entered afterwards.
            if (m_map.ActivePortal == this)
            {
                m_map.ActivePortal = null;
            }
        }

        private Map m_map;

        private string m_destinationLevelFile; ///< If it's an output portal, the level to load when the player jumps.
        private bool m_isActive; ///< Whether or not the player is within the portal's bounds.

        private const char c_destinationSeparator = '#';
        /// <summary>
        /// Milliseconds, as System.Timers.Timer takes its interval: 1000.0 is one second.
        /// </summary>
        private const double c_cooldownTime = 1000.0; ///< Interval to wait before allowing object to be reactivated.

        /// <summary>
        ///     Portal cooldown timer to not accidentally re-trigger a portal.
        /// </summary>
        private Timer m_cooldown = new Timer(c_cooldownTime);
    }
}
