/*
 * Tracks which ladder the player overlaps by setting the map's active ladder on trigger entry,
 * matching the player by object name.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace StarTaker
{
    public class Ladder : TriggerCollider
    {
        public static Ladder Create(GameObject gameObject, Map map)
        {
            var ladder = gameObject.AddComponent<Ladder>();
            ladder.m_map = map;

            return ladder;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.name == Player.NAME)
            {
                m_map.ActiveLadder = this;
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            // Checking the current ladder stops leaving one ladder from clearing a neighbouring
            // ladder that was entered first.
            if (other.name == Player.NAME && m_map.ActiveLadder == this)
            {
                m_map.ActiveLadder = null;
            }
        }
    }
}
