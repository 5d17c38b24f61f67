using System;
using Akavache.Sqlite3;
namespace EducationCore
{

    /// <summary>
    /// Deklarationen verhindern das wegoptimieren der AkavacheSqlite-Lib von Xamarin-AOT
    /// </summary>
    [Preserve]
    public static class LinkerPreserve
    {
        /// <summary>
        /// Naming SQLitePersistentBlobCache here keeps the type referenced for the linker. The
        /// throw means this class must never be touched at runtime.
        /// </summary>
        static LinkerPreserve()
        {
            throw (new Exception(typeof(SQLitePersistentBlobCache).FullName));
        }
    }

    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        { }
    }

}
