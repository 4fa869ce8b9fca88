// Stand-in for Prism's Prism.Common (IParameters, ParametersBase, IPageAware).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Prism.Common
{
    public interface IParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }
        int Count { get; }
        IEnumerable<string> Keys { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// Ordered key/value list; keys compare ordinally, a query string fills it with unescaped string values.
    /// </summary>
    public abstract class ParametersBase : IParameters
    {
        private readonly List<KeyValuePair<string, object>> m_entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        protected ParametersBase(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return;
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                this.Add(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
            }
        }

        public object this[string key] => this.m_entries.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.Ordinal)).Value;

        public int Count => this.m_entries.Count;

        public IEnumerable<string> Keys => this.m_entries.Select(e => e.Key);

        public void Add(string key, object value) => this.m_entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => this.m_entries.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));

        public T GetValue<T>(string key) => this.TryGetValue(key, out T value) ? value : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (KeyValuePair<string, object> entry in this.m_entries)
            {
                if (!string.Equals(entry.Key, key, StringComparison.Ordinal))
                    continue;
                value = ConvertValue<T>(entry.Value);
                return true;
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => this.m_entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        private static T ConvertValue<T>(object value)
        {
            if (value == null)
                return default;
            if (value is T typed)
                return typed;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.Parse(type, value.ToString());
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Implemented by services bound to one page (the page navigation service).
    /// </summary>
    public interface IPageAware
    {
        Page Page { get; set; }
    }
}
