using System;

namespace StarTaker.Utility
{
    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            var handler = eventHandler;
            if (handler != null) handler(sender, EventArgs.Empty);
        }
        public static void Raise<T>(this EventHandler<T> eventHandler, object sender, T args) where T : EventArgs
        {
            var handler = eventHandler;
            if (handler != null) handler(sender, args);
        }
    }
}
