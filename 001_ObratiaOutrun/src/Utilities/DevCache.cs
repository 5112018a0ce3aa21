using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Obratia.Outrun.Utilities.LocalSystem
{
    /// <summary>
    /// Objects shared between the copies of the program a user runs: kept in one file per user
    /// under the temp folder, guarded by a named mutex.
    /// </summary>
    public class DevCache
    {
        private readonly string path;
        private readonly Mutex mutex;

        public DevCache()
        {
            path = Path.Combine(Path.GetTempPath(), "Episode." + Environment.UserName + ".cache");
            mutex = new Mutex(false, @"Local\Episode.cache." + Environment.UserName);
        }

        /// <summary>
        /// Stores a serializable value under the key; with keepExisting a value already there stays.
        /// </summary>
        public void AddObject(string key, object value, bool keepExisting)
        {
            Locked(delegate
            {
                Dictionary<string, object> objects = Read();
                if (keepExisting && objects.ContainsKey(key))
                {
                    return;
                }
                objects[key] = value;
                using (FileStream stream = File.Create(path))
                {
                    new BinaryFormatter().Serialize(stream, objects);
                }
            });
        }

        /// <summary>
        /// Returns the value stored under the key, or null.
        /// </summary>
        public object GetObject(string key)
        {
            object value = null;
            Locked(delegate { Read().TryGetValue(key, out value); });
            return value;
        }

        private Dictionary<string, object> Read()
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, object>();
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
            }
        }

        private void Locked(Action action)
        {
            mutex.WaitOne();
            try
            {
                action();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
