// Stand-in for Akavache.Core's IBlobCache: a key/value store of JSON entries.
using System;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// A store addressed by key only; <see cref="JsonSerializationMixin"/> adds the typed calls.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>Stores <paramref name="json"/> under <paramref name="key"/>, replacing any entry.</summary>
        CacheResult<Unit> Insert(string key, string json, DateTimeOffset? absoluteExpiration = null);

        /// <summary>Yields the JSON stored under <paramref name="key"/>, or KeyNotFoundException.</summary>
        CacheResult<string> Get(string key);

        /// <summary>Removes the entry under <paramref name="key"/>, if any.</summary>
        CacheResult<Unit> Invalidate(string key);

        /// <summary>Completes once every earlier write is on disk.</summary>
        CacheResult<Unit> Flush();
    }
}
