/*
 * Carries one long value, interactiveTimestamp, to handlers of an event.
 */
using System;

namespace NorvaLix.EventHandler
{
    public class ExternalComponentInteractiveEventArgs : EventArgs
    {
        public long interactiveTimestamp { get; set; }
    }
}
