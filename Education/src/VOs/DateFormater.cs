/*
 * Static helpers that format a DateTime with the current culture's standard patterns: short date,
 * short time, short date with short time, and long date.
 */
using System;

namespace Education.VOs
{
    public class DateFormater
    {
        public static string GetDate(DateTime d)
        {
            return d.ToString("d");
        }

        public static string GetTime(DateTime d)
        {
            return d.ToString("t");
        }

        public static string GetDateTime(DateTime d)
        {
            return d.ToString("g");
        }

        public static string GetLongDate(DateTime d)
        {
            return d.ToString("D");
        }
    }
}
