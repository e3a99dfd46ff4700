/*
 * Carries a content string and a type string to handlers of an event.
 */
using System;

namespace NorvaLix.EventHandler
{
    public class DynamicQRContentEventArgs : EventArgs
    {
        public string content { get; set; }
        public string type { get; set; }

    }
}
