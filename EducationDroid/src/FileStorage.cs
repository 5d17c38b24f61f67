/*
 * Reads and writes files in a "files" folder under LocalApplicationData and is registered as
 * IFileStorage with the DependencyService. Saving, checksums, listings and cleanup all work only
 * in that folder. The Read methods go through Locate, which falls back to an Assets folder under
 * the app's base directory when the file is not in the private folder. The folder path is rebuilt,
 * and the folder created if needed, on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Education.Droid;
using Education.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileStorage))]
namespace Education.Droid
{
    /// <summary>
    /// Files in the app's private storage; a file that is not there is read from the app's assets
    /// (such as the config file).
    /// </summary>
    public class FileStorage : IFileStorage
    {
        private static string Folder
        {
            get
            {
                // SpecialFolderOption.Create and CreateDirectory together ensure the folder exists
                // before any file call. CreateDirectory does nothing if the folder is already
                // there.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "files");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public string GetFullPath(string fileName) => Path.Combine(Folder, fileName);

        public bool CheckIfFileExists(string fileName) => File.Exists(GetFullPath(fileName));

        public async Task<string> SaveFile(byte[] fileData, string fileName)
        {
            var path = GetFullPath(fileName);
            // An existing file of the same name is overwritten. The returned full path points into
            // the private folder.
            await File.WriteAllBytesAsync(path, fileData);
            return path;
        }

        public string GetFileChecksum(string fileName, HashAlgorithm algorithm)
        {
            // Returns null rather than throwing when the file is absent. Otherwise it returns
            // lowercase hex, for example 64 characters for SHA-256. The caller owns the algorithm
            // instance.
            if (!CheckIfFileExists(fileName))
                return null;
            using (var stream = File.OpenRead(GetFullPath(fileName)))
                return Convert.ToHexString(algorithm.ComputeHash(stream)).ToLowerInvariant();
        }

        public string[] GetFiles() => Directory.GetFiles(Folder).Select(Path.GetFileName).ToArray();

        /// <summary>
        /// Maps file name to size in bytes. Names are unique within one folder, so ToDictionary
        /// cannot hit a duplicate key.
        /// </summary>
        public Dictionary<string, long> GetFilesInfo() =>
            Directory.GetFiles(Folder).ToDictionary(Path.GetFileName, f => new FileInfo(f).Length);

        public bool DeleteOldFiles(int deleteOlderThanDays)
        {
            var deletedAll = true;
            // The cutoff is inclusive: with 7, every file last written at or before now minus 7
            // days is deleted. Only IOException is caught and turned into a false result, so other
            // errors stop the loop and propagate.
            foreach (var file in Directory.GetFiles(Folder).Where(f => File.GetLastWriteTime(f) <= DateTime.Now.AddDays(-deleteOlderThanDays)))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                    deletedAll = false;
                }
            }
            return deletedAll;
        }

        private static string Locate(string filename)
        {
            var path = Path.Combine(Folder, filename);
            // If neither location has the file, the Read methods throw FileNotFoundException.
            return File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "Assets", filename);
        }

        public Task<byte[]> ReadAsBytesAsync(string filename) => File.ReadAllBytesAsync(Locate(filename));

        public byte[] ReadAsBytes(string filename) => File.ReadAllBytes(Locate(filename));

        public Task<string> ReadAsStringAsync(string filename) => File.ReadAllTextAsync(Locate(filename));

        public string ReadAsString(string filename) => File.ReadAllText(Locate(filename));
    }
}
