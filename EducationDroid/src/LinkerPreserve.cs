/*
 * Holds a reference to the Akavache SQLite blob cache type inside a static constructor that throws
 * if it ever runs; the marking attribute is empty.
 */
using System;
using Akavache.Sqlite3;

namespace Education.Droid
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }

    public class PreserveAttribute : Attribute
    {
    }
}
