/*
 * Holds an event Guid and name as public fields, not properties.
 */
using System;

namespace Education.VOs
{
    public class QRCodeEvent
    {
        public Guid eventId;
        public string eventName;
    }
}
