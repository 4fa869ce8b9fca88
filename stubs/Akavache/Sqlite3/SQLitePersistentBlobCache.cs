// Stand-in for Akavache's Akavache.Sqlite3.SQLitePersistentBlobCache: here one JSON file per key in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Reactive;

namespace Akavache.Sqlite3
{
    /// <summary>
    /// A persistent cache: each entry is a file KEY.json holding the value's JSON, plus KEY.expires
    /// when it has an absolute expiration. Writes reach the disk before the call completes.
    /// </summary>
    public class SQLitePersistentBlobCache : IBlobCache
    {
        #region Fields

        private readonly string m_folder;
        private readonly object m_gate = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// The argument names a folder, where Akavache's class takes the path of one SQLite
        /// database file. The folder is created on the first insert.
        /// </summary>
        public SQLitePersistentBlobCache(string folder)
        {
            this.m_folder = folder;
        }

        #endregion

        #region Methods

        public CacheResult<Unit> Insert(string key, string json, DateTimeOffset? absoluteExpiration = null)
        {
            // The work runs at once on the calling thread, whereas Akavache queues it on a
            // scheduler. The value is stored as JSON text rather than as bytes.
            return new CacheResult<Unit>(() =>
            {
                lock (this.m_gate)
                {
                    Directory.CreateDirectory(this.m_folder);
                    File.WriteAllText(this.PathOf(key, ".json"), json);

                    if (absoluteExpiration.HasValue)
                    {
                        File.WriteAllText(this.PathOf(key, ".expires"), absoluteExpiration.Value.ToString("o"));
                    }
                    else
                    {
                        File.Delete(this.PathOf(key, ".expires"));
                    }
                }

                return Unit.Default;
            });
        }

        public CacheResult<string> Get(string key)
        {
            return new CacheResult<string>(() =>
            {
                lock (this.m_gate)
                {
                    var path = this.PathOf(key, ".json");
                    var expiresPath = this.PathOf(key, ".expires");

                    if (File.Exists(expiresPath) &&
                        DateTimeOffset.Parse(File.ReadAllText(expiresPath), CultureInfo.InvariantCulture) <= DateTimeOffset.Now)
                    {
                        File.Delete(path);
                        File.Delete(expiresPath);
                    }

                    if (File.Exists(path))
                    {
                        return File.ReadAllText(path);
                    }
                }

                throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
            });
        }

        public CacheResult<Unit> Invalidate(string key)
        {
            return new CacheResult<Unit>(() =>
            {
                lock (this.m_gate)
                {
                    if (Directory.Exists(this.m_folder))
                    {
                        File.Delete(this.PathOf(key, ".json"));
                        File.Delete(this.PathOf(key, ".expires"));
                    }
                }

                return Unit.Default;
            });
        }

        public CacheResult<Unit> Flush()
        {
            // Every write is completed on disk before it returns, so there is nothing to wait for.
            return new CacheResult<Unit>(() => Unit.Default);
        }

        private string PathOf(string key, string extension)
        {
            return Path.Combine(this.m_folder, Uri.EscapeDataString(key) + extension);
        }

        #endregion
    }
}
