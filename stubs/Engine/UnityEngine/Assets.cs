// Stand-in for Unity's asset types: blank assets that hold the values the game sets on them.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) { var o = (ScriptableObject)Activator.CreateInstance(t, true); o.name = t.Name; return o; }
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public partial class Texture2D : Texture
    {
        Color[] pixels;
        byte[] encoded = new byte[0]; // the image file's bytes as loaded: no codec, they are what it encodes to
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        internal Texture2D() : this(1, 1) { }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        /// <summary>
        /// Only the bytes are kept: size and pixels are left as they were, and EncodeToPNG hands
        /// back these same bytes whatever SetPixel or SetPixels wrote; Unity decodes the image,
        /// resizes the texture to it and encodes its current pixels.
        /// </summary>
        public bool LoadImage(byte[] data) { encoded = data ?? new byte[0]; return encoded.Length > 0; }
        public byte[] EncodeToPNG() => encoded;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public void Release() { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D(1, 1);
        public Rect rect { get; private set; } = new Rect(0, 0, 1, 1);
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// Uses the rect's pixel size as world units, and Create drops pixelsPerUnit; Unity divides
        /// by it, so a 200 by 100 sprite at the default 100 spans 2 by 1 there.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }
        public Vector3 size => extents * 2;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never null here; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public partial class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();
        readonly System.Collections.Generic.HashSet<string> keywords = new System.Collections.Generic.HashSet<string>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source?.shader; if (source != null) { foreach (var kv in source.values) values[kv.Key] = kv.Value; keywords.UnionWith(source.keywords); } }
        internal Material() { }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get; set; }
        public void SetFloat(string n, float v) => values[n] = v;
        public void SetFloat(int id, float v) => values[id.ToString()] = v;
        public float GetFloat(string n) => values.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => GetFloat(id.ToString());
        public void SetInt(string n, int v) => values[n] = (float)v;
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetColor(string n, Color c) => values[n] = c;
        public void SetColor(int id, Color c) => values[id.ToString()] = c;
        public Color GetColor(string n) => values.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int id) => GetColor(id.ToString());
        public void SetVector(string n, Vector4 v) => values[n] = v;
        public Vector4 GetVector(string n) => values.TryGetValue(n, out var v) && v is Vector4 x ? x : Vector4.zero;
        public void SetTexture(string n, Texture t) => values[n] = t;
        public Texture GetTexture(string n) => values.TryGetValue(n, out var v) ? v as Texture : null;
        /// <summary>
        /// Always true; Unity checks the material's shader.
        /// </summary>
        public bool HasProperty(string n) => true;
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
    }

    public partial class AudioClip : Object
    {
        public float length { get; internal set; } = 1f;
        public int samples => 44100;
        public int frequency => 44100;
    }

    public partial class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
        public override string ToString() => text;
    }
}
