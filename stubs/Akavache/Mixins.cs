// Stand-in for Akavache's extension methods (JsonSerializationMixin, BulkOperationsMixin,
// HttpMixinExtensions): the overloads the app calls. Objects are stored as JSON under their key
// together with their type name, so GetAllObjects<T> and InvalidateAllObjects<T> select by type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Akavache.Sqlite3;
using Newtonsoft.Json;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        private static SQLitePersistentBlobCache Store(IBlobCache blobCache)
        {
            return (SQLitePersistentBlobCache)blobCache;
        }

        private static byte[] Serialize<T>(T value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, SerializerSettings));
        }

        private static T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), SerializerSettings);
        }

        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            try
            {
                Store(blobCache).Put(key, Serialize(value), typeof(T).FullName, absoluteExpiration);
                return Observable.Return(Unit.Default);
            }
            catch (Exception e)
            {
                return Observable.Throw<Unit>(e);
            }
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            try
            {
                return Observable.Return(Deserialize<T>(Store(blobCache).Get(key).Value));
            }
            catch (Exception e)
            {
                return Observable.Throw<T>(e);
            }
        }

        public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache blobCache)
        {
            try
            {
                return Observable.Return<IEnumerable<T>>(Store(blobCache).OfType(typeof(T).FullName)
                    .Select(e => Deserialize<T>(e.Value.Value)).ToList());
            }
            catch (Exception e)
            {
                return Observable.Throw<IEnumerable<T>>(e);
            }
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Invalidate(key);
        }

        public static IObservable<Unit> InvalidateAllObjects<T>(this IBlobCache blobCache)
        {
            var store = Store(blobCache);
            store.Remove(store.OfType(typeof(T).FullName).Select(e => e.Key));
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Returns the cached object if there is one, else fetches, stores and returns it.
        /// </summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return Observable.FromAsync(async () =>
            {
                var entry = Store(blobCache).Find(key);
                if (entry != null)
                    return Deserialize<T>(entry.Value);
                var value = await fetchFunc().ConfigureAwait(false);
                blobCache.InsertObject(key, value, absoluteExpiration);
                return value;
            }).StartNow();
        }

        /// <summary>
        /// Emits the cached object first (if there is one), then, when nothing is cached or the
        /// predicate says the entry's creation time calls for it, fetches, stores and emits the
        /// fresh one. Subscribers share one run.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null)
        {
            return Observable.Create<T>(async observer =>
            {
                var entry = Store(blobCache).Find(key);
                if (entry != null)
                    observer.OnNext(Deserialize<T>(entry.Value));
                if (entry == null || fetchPredicate == null || fetchPredicate(entry.CreatedAt))
                {
                    var value = await fetchFunc().ConfigureAwait(false);
                    blobCache.InsertObject(key, value, absoluteExpiration);
                    observer.OnNext(value);
                }
                observer.OnCompleted();
            }).StartNow();
        }
    }

    internal static class ObservableStart
    {
        /// <summary>Runs the operation at once, as Akavache does, and replays its values to every subscriber.</summary>
        internal static IObservable<T> StartNow<T>(this IObservable<T> operation)
        {
            var replay = operation.Replay();
            replay.Connect();
            return replay;
        }
    }

    public static class BulkOperationsMixin
    {
        public static IObservable<Unit> Invalidate(this IBlobCache blobCache, IEnumerable<string> keys)
        {
            ((SQLitePersistentBlobCache)blobCache).Remove(keys);
            return Observable.Return(Unit.Default);
        }
    }

    public static class HttpMixinExtensions
    {
        /// <summary>
        /// Returns the cached download unless fetchAlways is set or nothing is cached; otherwise
        /// downloads the URL with the given headers and stores the bytes. HTTP errors surface as
        /// WebException, with the server's response attached.
        /// </summary>
        public static IObservable<byte[]> DownloadUrl(this IBlobCache blobCache, string key, string url, IDictionary<string, string> headers = null, bool fetchAlways = false, DateTimeOffset? absoluteExpiration = null)
        {
            return Observable.FromAsync(async () =>
            {
                var entry = ((SQLitePersistentBlobCache)blobCache).Find(key);
                if (entry != null && !fetchAlways)
                    return entry.Value;

                var request = WebRequest.CreateHttp(url);
                if (headers != null)
                    foreach (var header in headers)
                        request.Headers[header.Key] = header.Value;
                using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                using (var body = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    await body.CopyToAsync(memory).ConfigureAwait(false);
                    var data = memory.ToArray();
                    await blobCache.Insert(key, data, absoluteExpiration);
                    return data;
                }
            }).StartNow();
        }
    }
}
