// Stand-in for the Unity engine API (UnityEngine.Resources, UnityEngine.TextAsset): Load reads
// Resources/<path>.<ext> beside the assembly (AppContext.BaseDirectory), else under the folder named by the env var
// GAME_RESOURCES_PATH, as a TextAsset (text and bytes); one asset object per file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public TextAsset() { }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly string[] k_TextExtensions = { ".txt", ".bytes", ".csv", ".json", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static Dictionary<string, TextAsset> s_Loaded = new Dictionary<string, TextAsset>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Only TextAsset loads here: a type TextAsset can't be assigned to, such as a texture,
            // gives null, while Unity loads those assets too.
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = FindFile(path);
            if (file == null) return null;
            TextAsset asset;
            if (!s_Loaded.TryGetValue(file, out asset))
            {
                asset = new TextAsset();
                asset.m_Bytes = File.ReadAllBytes(file);
                asset.name = Path.GetFileNameWithoutExtension(file);
                s_Loaded[file] = asset;
            }
            return asset;
        }

        static string FindFile(string path)
        {
            List<string> roots = new List<string>();
            roots.Add(Path.Combine(AppContext.BaseDirectory, "Resources"));
            string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(env)) roots.Add(env);
            foreach (string root in roots)
            {
                foreach (string ext in k_TextExtensions)
                {
                    string file = Path.Combine(root, path + ext);
                    if (File.Exists(file)) return file;
                }
            }
            return null;
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
        }
    }
}
