/*
 * Keeps serializable items as files in the application's isolated store, one item a file at
 * dir/name, written and read through CustomBinaryWriter/Reader. Listings are ordered oldest write
 * first, so the last name is the newest item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace ZalnoRen.Common
{
    internal static class IsolatedStorageUtils
    {
        public static void CreateDirectoryIfNotFound(string dir)
        {
            // Each helper opens and disposes its own store handle, so no handle is held between
            // calls.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(dir))
                    store.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Returns bare file names without the directory, matched by the prefix wildcard; a missing
        /// directory gives an empty array. Files with equal write times are ordered by ordinal
        /// name, so the order is stable.
        /// </summary>
        public static string[] GetAllFileNames(string dir, string prefix)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(dir))
                    return new string[0];
                return store.GetFileNames(dir + "/" + prefix + "*")
                            .OrderBy(name => store.GetLastWriteTime(dir + "/" + name))
                            .ThenBy(name => name, StringComparer.Ordinal)
                            .ToArray();
            }
        }

        /// <summary>
        /// Reads the files in the same oldest-first order; an exception while reading any one file
        /// propagates, and no list is returned.
        /// </summary>
        public static List<T> GetAll<T>(string dir, string prefix) where T : ICustomSerializable, new()
        {
            return GetAllFileNames(dir, prefix).Select(name => Get<T>(dir, name)).ToList();
        }

        public static T Get<T>(string dir, string name) where T : ICustomSerializable, new()
        {
            return ConvertBinaryData<T>(GetBinaryData(dir, name));
        }

        /// <summary>
        /// CreateFile replaces any existing file of that name, so saving under a name already in
        /// use overwrites that item.
        /// </summary>
        public static void Save(string dir, string name, ICustomSerializable item)
        {
            CreateDirectoryIfNotFound(dir);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var writer = new CustomBinaryWriter(store.CreateFile(dir + "/" + name));
                item.Write(writer);
                writer.Close();
            }
        }

        /// <summary>
        /// Deleting a file that is not there does nothing.
        /// </summary>
        public static void Delete(string dir, string name)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(dir + "/" + name))
                    store.DeleteFile(dir + "/" + name);
            }
        }

        /// <summary>
        /// Copies the whole file into memory; FileMode.Open makes this throw when the file does not
        /// exist.
        /// </summary>
        public static byte[] GetBinaryData(string dir, string name)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(dir + "/" + name, FileMode.Open, FileAccess.Read))
            {
                var data = new MemoryStream();
                stream.CopyTo(data);
                return data.ToArray();
            }
        }

        /// <summary>
        /// Builds T with its parameterless constructor and lets it fill itself from the bytes; Get
        /// chains GetBinaryData into this.
        /// </summary>
        public static T ConvertBinaryData<T>(byte[] data) where T : ICustomSerializable, new()
        {
            T item = new T();
            item.Read(new CustomBinaryReader(new MemoryStream(data)));
            return item;
        }
    }
}
