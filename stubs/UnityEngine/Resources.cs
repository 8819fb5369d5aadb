// Stands in for Unity 4's Resources folder: assets registered by the start, text files from src/Resources, blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;
        public TextAsset(byte[] bytes) { _bytes = bytes ?? new byte[0]; }
        public string text { get { return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private static string _dataRoot;

        /// <summary>The folder whose files Load reads ("&lt;repo&gt;/src/Resources", or the copy the build puts
        /// beside the assemblies, unless set).</summary>
        public static string DataRoot
        {
            get
            {
                if (_dataRoot == null && Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Resources")))
                    _dataRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
                if (_dataRoot == null)
                    for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    {
                        string r = Path.Combine(d.FullName, "src", "Resources");
                        if (Directory.Exists(r)) { _dataRoot = r; break; }
                    }
                return _dataRoot;
            }
            set { _dataRoot = value; }
        }

        /// <summary>Makes an asset (a prefab root with IsAsset set, a texture...) loadable by its path under Resources.</summary>
        public static void Register(string path, Object asset) { _assets[path] = asset; }

        internal static void Reset() { _assets.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object a;
            if (_assets.TryGetValue(path, out a) && a && systemTypeInstance.IsInstanceOfType(a)) return a;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && DataRoot != null)
                foreach (var ext in new[] { ".json", ".txt", ".bytes" })
                {
                    string file = Path.Combine(DataRoot, path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(TextAsset)) return null;
            // art the stand-in has no file for: a blank placeholder of the asked type
            Object blank = null;
            if (typeof(Texture).IsAssignableFrom(systemTypeInstance) && systemTypeInstance.IsAssignableFrom(typeof(Texture2D))) blank = new Texture2D(1, 1);
            else if (systemTypeInstance == typeof(Material)) blank = new Material((Shader)null);
            else if (systemTypeInstance == typeof(AudioClip)) blank = new AudioClip();
            if (blank != null) { blank.name = Path.GetFileName(path); _assets[path] = blank; }
            return blank;
        }

        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
