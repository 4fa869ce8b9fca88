/*
 * Holds a typeof reference to the Akavache SQLite blob cache type inside a static constructor.
 */
using System;

namespace MelvaDex.VelvaRex
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new Exception(typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName);
        }
    }

    public class PreserveAttribute : Attribute
    { }
}
