/*
 * Base component giving trigger subclasses shared access to a map and a player.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace StarTaker
{
    public class TriggerCollider : MonoBehaviour
    {
        protected Player player;
        protected Map m_map;
    }
}
