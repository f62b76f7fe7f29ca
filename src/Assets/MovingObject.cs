/*
 * Moves its GameObject back and forth along one axis. Init reads direction, distance, optional
 * speed and optional trigger name from map properties, and Update steps the position each frame
 * until the travelled distance reaches the limit and then flips the speed's sign. When a trigger
 * is named, the object starts inactive and each TurnedOn or TurnedOff event toggles it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using StarTaker.Utility;

namespace StarTaker {
  internal class MovingObject : MonoBehaviour {
    private const string c_direction = "direction";
    private const string c_distance = "distance";
    private const string c_speed = "speed";
    private const string c_triggerName = "trigger_name";
    
    private Vector2 m_startingPosition;
    private Direction m_direction;

    private int m_distance;
    private float m_distanceTravelled;
    private float m_moveSpeed;
    private bool m_isActive = true;
    
    /// <summary>
    /// Requires "direction" and "distance" and throws without them. The direction text is parsed
    /// case-sensitively, so it must be "up", "down", "left" or "right". The start position is
    /// captured here, so the GameObject must already be placed.
    /// </summary>
    public virtual void Init(Dictionary<string, string> properties) {
      if (!properties.ContainsKey(c_direction)) {
        throw new ArgumentException("Required property '{0}' was not specified.".FormatInvariant(c_direction));
      }
      
      if (!properties.ContainsKey(c_distance)) {
        throw new ArgumentException("Required property '{0}' was not specified.".FormatInvariant(c_distance));
      }
      
      m_moveSpeed = properties.ContainsKey(c_speed) ? Int32.Parse(properties[c_speed]) : Game.Instance.DefaultPlatformMoveSpeed;
      m_direction = (Direction)Enum.Parse(typeof(Direction), properties[c_direction]);
      m_distance = Int32.Parse(properties[c_distance]);

      m_startingPosition = gameObject.transform.position;

      // Negating speed for down and left lets one signed value cover both senses of each axis.
      if (m_direction == Direction.down || m_direction == Direction.left) {
        m_moveSpeed *= -1;
      }

      m_distanceTravelled = 0;

      if (properties.ContainsKey(c_triggerName)) {
        var triggerName = properties[c_triggerName];
        // If the named object is not found, the error is logged and the object stays active and
        // moves without a trigger.
        GameObject trigger = GameObject.Find(triggerName);
        if (trigger == null) {
          Debug.LogError("Failed to locate moving object's trigger object '{0}'.".FormatInvariant(triggerName));
        } else {
          Trigger t = trigger.GetComponent<Trigger>();
          t.TurnedOn += OnTriggerToggled;
          t.TurnedOff += OnTriggerToggled;
          m_isActive = false;
        }
      }
    }

    private void OnTriggerToggled(object sender, EventArgs e) {
      m_isActive = !m_isActive;
    }
    
    private void Update() {
      if (!m_isActive) {
        return;
      }

      // For example, distance 3 and speed 2 at 60 frames per second reaches the limit after about
      // 90 frames. The last step can overshoot by up to one frame's movement, and the frame that
      // reverses direction does not move.
      if (m_distanceTravelled < m_distance) {
        float speed = m_moveSpeed * Time.deltaTime;

        Vector2 newPosition = gameObject.transform.position;
        switch (m_direction) {
          case Direction.up:
          case Direction.down:
            newPosition = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y + speed);
            break;
          case Direction.left:
          case Direction.right:
            newPosition = new Vector2(gameObject.transform.position.x + speed, gameObject.transform.position.y);
            break;
        }
        
        gameObject.transform.position = newPosition;

        m_distanceTravelled += Math.Abs(speed);
      } else {
        m_distanceTravelled = 0;
        //reverse the direction
        m_moveSpeed *= -1;
      }
    }

    private enum Direction {
      up,
      down,
      left,
      right
    }
  }
}
