/*
 * A lever that toggles its trigger state when the activate key is released while something is
 * touching it.
 */
using UnityEngine;

namespace StarTaker
{
    public class LeverTrigger : Trigger
    {
        bool m_isActive;

        void OnCollisionEnter2D(Collision2D collision)
        {
            m_isActive = true;
        }

        void OnCollisionExit2D(Collision2D collision)
        {
            m_isActive = false;
        }

        void Update()
        {
            if (m_isActive)
            {
                // GetKeyUp is true only in the frame of release, so holding the key toggles just
                // once.
                if (Input.GetKeyUp(Game.Instance.Input.ActivateTriggerKey))
                {
                    Toggle();
                }
            }
        }
    }
}
