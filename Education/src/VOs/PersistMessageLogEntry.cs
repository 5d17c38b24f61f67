/*
 * Pairs a creation time with one Message as a single log record.
 */
using System;

namespace Education.VOs
{
    public class PersistMessageLogEntry
    {
        public DateTime Created { get; set; }
        public Message Message { get; set; }
    }
}
