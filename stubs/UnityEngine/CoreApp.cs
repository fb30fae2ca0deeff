// Stand-in for the Unity engine: Debug, LogType, Application (paths, Quit, the log event), RuntimePlatform,
// PlayerPrefs (kept in a file), Resources (what the project ships beside the assembly) and TextAsset.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>
    /// This stub has only these two platforms, with the same values as Unity's enum, which has many
    /// more.
    /// </summary>
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13 }

    /// <summary>Writes to the console and raises Application.logMessageReceived (on the main thread).</summary>
    public static class Debug
    {
        static readonly object consoleLock = new object();
        static readonly ConcurrentQueue<(string, string, LogType)> queued = new ConcurrentQueue<(string, string, LogType)>();

        public static void Log(object message) => Write(LogType.Log, Text(message), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
        public static void LogError(object message) => Write(LogType.Error, Text(message), new System.Diagnostics.StackTrace(1, false).ToString());

        /// <summary>An exception thrown out of a message or a coroutine.</summary>
        internal static void LogExceptionInternal(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            Write(LogType.Exception, e.GetType().FullName + ": " + e.Message, e.StackTrace ?? "");
        }

        static string Text(object message) => message == null ? "Null" : message.ToString();

        static void Write(LogType type, string condition, string stackTrace)
        {
            lock (consoleLock)
            {
                switch (type)
                {
                    case LogType.Log: Console.WriteLine(condition); break;
                    case LogType.Warning: Console.WriteLine("Warning: " + condition); break;
                    case LogType.Error: Console.WriteLine("Error: " + condition); break;
                    default: Console.WriteLine("Exception: " + condition + Environment.NewLine + stackTrace); break;
                }
            }
            int main = FrameLoop.mainThread;
            if (main != 0 && Environment.CurrentManagedThreadId != main) queued.Enqueue((condition, stackTrace, type));
            else Application.RaiseLog(condition, stackTrace, type);
        }

        /// <summary>Delivers messages logged on other threads (called by the frame loop on the main thread).</summary>
        internal static void DeliverQueued()
        {
            while (queued.TryDequeue(out var m)) Application.RaiseLog(m.Item1, m.Item2, m.Item3);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e); }
            }
        }

        /// <summary>The folder of the running assembly.</summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static bool isEditor => false;

        /// <summary>$REALM_DATA if set, else ~/.local/share/Realm (created).</summary>
        public static string persistentDataPath
        {
            get
            {
                // In this stub the folder comes from REALM_DATA or a fixed path under the home
                // folder, whereas Unity's Linux player reads no such variable and uses a folder
                // under ~/.config/unity3d named for the company and product.
                var env = Environment.GetEnvironmentVariable("REALM_DATA");
                string p = !string.IsNullOrEmpty(env)
                    ? Path.GetFullPath(env)
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Realm");
                return Ensure(p);
            }
        }

        /// <summary>Beside the data folder when $REALM_DATA is set, else in the system's temp folder (created).</summary>
        public static string temporaryCachePath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("REALM_DATA");
                string p = !string.IsNullOrEmpty(env)
                    ? Path.GetFullPath(Path.Combine(persistentDataPath, "..", "RealmCache"))
                    : Path.Combine(Path.GetTempPath(), "RealmCache");
                return Ensure(p);
            }
        }

        static string Ensure(string dir)
        {
            try { Directory.CreateDirectory(dir); } catch (Exception) { }
            return dir;
        }

        /// <summary>
        /// This stub always gives LinuxPlayer, whatever system the program runs on, whereas Unity
        /// reports the platform that is actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// This stub only logs the address, whereas Unity hands it to the system to open, for
        /// example in a browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit() => Quit(0);

        /// <summary>Ends FrameLoop.Run after the current frame, with this exit code.</summary>
        public static void Quit(int exitCode)
        {
            FrameLoop.RequestQuit(exitCode);
            PlayerPrefs.Save();
        }
    }

    /// <summary>Settings kept in &lt;persistentDataPath&gt;/playerprefs.json, loaded on first use.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object gate = new object();
        static Store store;
        static string file;
        static bool dirty, hooked;
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        static Store Data
        {
            get
            {
                if (store != null) return store;
                file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                try { store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), options) : null; }
                catch (Exception e) { Console.WriteLine("PlayerPrefs: could not read " + file + ": " + e.Message); }
                store ??= new Store();
                store.ints ??= new Dictionary<string, int>();
                store.floats ??= new Dictionary<string, float>();
                store.strings ??= new Dictionary<string, string>();
                if (!hooked) { hooked = true; AppDomain.CurrentDomain.ProcessExit += (s, e) => Save(); }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate) return Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (gate) return Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate) return Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (gate) { var d = Data; d.floats.Remove(key); d.strings.Remove(key); d.ints[key] = value; dirty = true; }
        }

        public static void SetFloat(string key, float value)
        {
            lock (gate) { var d = Data; d.ints.Remove(key); d.strings.Remove(key); d.floats[key] = value; dirty = true; }
        }

        public static void SetString(string key, string value)
        {
            lock (gate) { var d = Data; d.ints.Remove(key); d.floats.Remove(key); d.strings[key] = value ?? ""; dirty = true; }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                var d = Data;
                if (d.ints.Remove(key) | d.floats.Remove(key) | d.strings.Remove(key)) dirty = true;
            }
        }

        /// <summary>Writes the file if anything changed.</summary>
        public static void Save()
        {
            lock (gate)
            {
                if (store == null || !dirty) return;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    string tmp = file + ".tmp";
                    File.WriteAllText(tmp, JsonSerializer.Serialize(store, options));
                    File.Move(tmp, file, true);
                    dirty = false;
                }
                catch (Exception e) { Console.WriteLine("PlayerPrefs: could not write " + file + ": " + e.Message); }
            }
        }

        /// <summary>Saves and forgets the cache, so the next use reads the file again (FrameLoop.Reset).</summary>
        internal static void Unload()
        {
            lock (gate) { Save(); store = null; dirty = false; }
        }
    }

    /// <summary>Text shipped in the project's Resources folder.</summary>
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data ?? new byte[0]; }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
    }

    /// <summary>Reads what the project ships in a folder "Resources" beside the assembly: text and bytes as
    /// TextAssets. Nothing else is shipped, so every other load gives null.</summary>
    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, TextAsset> loaded = new Dictionary<string, TextAsset>();
        static Font builtinFont;

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            if (path == null || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            lock (loaded)
            {
                if (loaded.TryGetValue(path, out var cached) && cached) return (T)(Object)cached;
                foreach (var ext in textExtensions)
                {
                    string file = Path.Combine(Root, path + ext);
                    if (!File.Exists(file)) continue;
                    var asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                    loaded[path] = asset;
                    return (T)(Object)asset;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            string dir = Path.Combine(Root, path ?? "");
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
            {
                var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var f in files)
                {
                    if (Array.IndexOf(textExtensions, Path.GetExtension(f).ToLowerInvariant()) < 0) continue;
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    var asset = Load<T>(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length));
                    if (asset != null) found.Add(asset);
                }
            }
            return found.ToArray();
        }

        /// <summary>The engine's built-in font ("LegacyRuntime.ttf"); nothing else is built in.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Font)) return null;
            lock (loaded)
            {
                if (!builtinFont) builtinFont = new Font() { name = Path.GetFileNameWithoutExtension(path) };
                return (T)(Object)builtinFont;
            }
        }
    }
}
