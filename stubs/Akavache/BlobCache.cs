// Stand-in for Akavache's BlobCache and IBlobCache: only the members the app calls.
// The user-account cache keeps its entries, with their expiry, in a JSON file under the
// device's data folder (LocalApplicationData), so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using Akavache.Sqlite3;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> Flush();

        IObservable<Unit> Vacuum();

        IObservable<IEnumerable<string>> GetAllKeys();
    }

    public static class BlobCache
    {
        private static readonly object Sync = new object();
        private static IBlobCache _userAccount;

        public static string ApplicationName { get; set; }

        public static IBlobCache UserAccount
        {
            get
            {
                lock (Sync)
                {
                    if (_userAccount == null)
                    {
                        if (string.IsNullOrEmpty(ApplicationName))
                            throw new Exception("Make sure to set BlobCache.ApplicationName on startup");
                        var folder = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                Environment.SpecialFolderOption.Create), ApplicationName, "BlobCache");
                        _userAccount = new SQLitePersistentBlobCache(Path.Combine(folder, "userblobs.json"));
                    }
                    return _userAccount;
                }
            }
        }
    }
}
