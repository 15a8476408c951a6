// Part of the plain stand-in of the Windows Phone platform: the application settings dictionary, saved to a file in the isolated store.
using System.Collections.Generic;
using System.Globalization;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Only the indexer, Add, Contains and Save exist here, while the platform class also has
    /// Remove, TryGetValue, Clear, Count, Keys and Values.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private IsolatedStorageSettings() { }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (typeof(IsolatedStorageSettings))
                    return applicationSettings ?? (applicationSettings = Load());
            }
        }

        public object this[string key]
        {
            get { lock (values) return values.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException(key); }
            set { lock (values) values[key] = value; }
        }

        public void Add(string key, object value)
        {
            lock (values) values.Add(key, value);
        }

        public bool Contains(string key)
        {
            lock (values) return values.ContainsKey(key);
        }

        // Each entry is written as key, type name and invariant text, so it comes back as the same type.
        public void Save()
        {
            lock (values)
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var w = new BinaryWriter(store.CreateFile(FileName)))
                {
                    w.Write(values.Count);
                    foreach (var e in values)
                    {
                        w.Write(e.Key);
                        w.Write(e.Value == null ? "" : e.Value.GetType().AssemblyQualifiedName);
                        w.Write(e.Value is DateTime d ? d.ToBinary().ToString(CultureInfo.InvariantCulture)
                                                      : Convert.ToString(e.Value, CultureInfo.InvariantCulture) ?? "");
                    }
                }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return settings;
                using (var r = new BinaryReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        string key = r.ReadString(), typeName = r.ReadString(), text = r.ReadString();
                        // Values come back through Convert.ChangeType from text, so only enums,
                        // DateTime and types that convert from a string load again, unlike the
                        // platform, which serializes settings with DataContractSerializer.
                        Type t = typeName == "" ? null : Type.GetType(typeName, true);
                        settings.values[key] = t == null ? null
                            : t.IsEnum ? Enum.Parse(t, text)
                            : t == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                            : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
                    }
            }
            return settings;
        }
    }
}
