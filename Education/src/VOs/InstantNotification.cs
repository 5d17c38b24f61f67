/*
 * Holds a notification's title, content and type as three plain strings.
 */
using System;

namespace Education.VOs
{
    public class InstantNotification
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public string Type { get; set; }
    }
}
