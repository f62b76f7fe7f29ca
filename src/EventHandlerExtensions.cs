/*
 * Lets callers raise an event without a null check: the handler is invoked only when non-null, and
 * the plain form passes EventArgs.Empty.
 */
using System;

namespace StarTaker.Utility
{
    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            if (eventHandler != null) eventHandler(sender, EventArgs.Empty);
        }
        public static void Raise<T>(this EventHandler<T> eventHandler, object sender, T args) where T : EventArgs
        {
            if (eventHandler != null) eventHandler(sender, args);
        }
    }
}
