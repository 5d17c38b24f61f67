// Stand-in for Akavache.Sqlite3.SQLitePersistentBlobCache: the persistent cache behind
// BlobCache.UserAccount. Instead of SQLite it keeps every entry (bytes, type name, creation time,
// expiry) in one JSON file, rewritten on each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        internal class Entry
        {
            public byte[] Value { get; set; }
            public string TypeName { get; set; }
            public DateTimeOffset CreatedAt { get; set; }
            public DateTimeOffset? ExpiresAt { get; set; }
        }

        private readonly string _file;
        private readonly Dictionary<string, Entry> _entries;

        public SQLitePersistentBlobCache(string file)
        {
            _file = file;
            _entries = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(file)) ?? new Dictionary<string, Entry>()
                : new Dictionary<string, Entry>();
        }

        internal void Put(string key, byte[] data, string typeName, DateTimeOffset? absoluteExpiration)
        {
            lock (_entries)
            {
                _entries[key] = new Entry
                {
                    Value = data,
                    TypeName = typeName,
                    CreatedAt = DateTimeOffset.Now,
                    ExpiresAt = absoluteExpiration
                };
                Save();
            }
        }

        /// <summary>The live entry under the key, or null when it is absent or has expired.</summary>
        internal Entry Find(string key)
        {
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var entry))
                    return null;
                if (entry.ExpiresAt.HasValue && entry.ExpiresAt.Value <= DateTimeOffset.Now)
                {
                    _entries.Remove(key);
                    Save();
                    return null;
                }
                return entry;
            }
        }

        internal Entry Get(string key)
        {
            return Find(key) ?? throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
        }

        internal List<KeyValuePair<string, Entry>> OfType(string typeName)
        {
            lock (_entries)
            {
                return _entries.Where(e => e.Value.TypeName == typeName
                                           && (!e.Value.ExpiresAt.HasValue || e.Value.ExpiresAt.Value > DateTimeOffset.Now))
                    .ToList();
            }
        }

        internal void Remove(IEnumerable<string> keys)
        {
            lock (_entries)
            {
                foreach (var key in keys.ToList())
                    _entries.Remove(key);
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            var temp = _file + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(_entries));
            // Every change rewrites the whole dictionary. It is written to the .tmp file and then
            // moved over the target, so a write that fails part way leaves the previous file in
            // place.
            File.Move(temp, _file, true);
        }

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            Put(key, data, null, absoluteExpiration);
            // The entry is stored and the file rewritten during this call, before anything
            // subscribes. The observable then only yields one Unit, so a failed write throws from
            // Insert itself.
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Invalidate(string key)
        {
            Remove(new[] { key });
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Flush()
        {
            lock (_entries)
                Save();
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Vacuum()
        {
            lock (_entries)
            {
                var expired = _entries.Where(e => e.Value.ExpiresAt.HasValue && e.Value.ExpiresAt.Value <= DateTimeOffset.Now)
                    .Select(e => e.Key).ToList();
                Remove(expired);
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            lock (_entries)
            {
                var now = DateTimeOffset.Now;
                return Observable.Return<IEnumerable<string>>(_entries
                    .Where(e => !e.Value.ExpiresAt.HasValue || e.Value.ExpiresAt.Value > now)
                    .Select(e => e.Key).ToList());
            }
        }
    }
}
