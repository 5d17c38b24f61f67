/*
 * Abstracts file storage in both synchronous and Task-based forms. It covers checking, locating,
 * saving, hashing, listing and deleting files, and reading them as bytes or text.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Education.Interfaces
{
    public interface IFileStorage
    {
        bool CheckIfFileExists(string fileName);

        string GetFullPath(string fileName);

        Task<string> SaveFile(byte[] fileData, string fileName);

        /// <summary>
        /// The caller supplies the HashAlgorithm, so the same file can be hashed with different
        /// algorithms.
        /// </summary>
        string GetFileChecksum(string fileName, HashAlgorithm algorithm);

        string[] GetFiles();

        Dictionary<string, long> GetFilesInfo();

        bool DeleteOldFiles(int deleteOlderThanDays);

        Task<byte[]> ReadAsBytesAsync(string filename);

        byte[] ReadAsBytes(string filename);

        Task<string> ReadAsStringAsync(string filename);

        string ReadAsString(string filename);

    }
}
