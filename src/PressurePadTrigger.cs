/*
 * Toggles on each collision start and end, so the pad flips back when released.
 */
using UnityEngine;

namespace StarTaker
{
    public class PressurePadTrigger : Trigger
    {
        void OnCollisionEnter2D(Collision2D collision)
        {
            Toggle();
        }

        void OnCollisionExit2D(Collision2D collision)
        {
            Toggle();
        }
    }
}
