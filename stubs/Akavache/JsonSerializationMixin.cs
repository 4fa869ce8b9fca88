// Stand-in for Akavache.Core's JsonSerializationMixin: typed objects stored as JSON (Newtonsoft).
using System;
using System.Reactive;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Typed access to an <see cref="IBlobCache"/>. The type argument is not part of the key: a
    /// value written as List&lt;T&gt; reads back as IList&lt;T&gt; (a List&lt;T&gt;).
    /// </summary>
    public static class JsonSerializationMixin
    {
        #region Fields

        private static readonly JsonSerializerSettings m_settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        #endregion

        #region Methods

        public static CacheResult<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            return blobCache.Insert(key, JsonConvert.SerializeObject(value, typeof(T), m_settings), absoluteExpiration);
        }

        public static CacheResult<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            var json = blobCache.Get(key);

            return new CacheResult<T>(() => JsonConvert.DeserializeObject<T>(json.Wait(), m_settings));
        }

        public static CacheResult<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Invalidate(key);
        }

        #endregion
    }
}
