// Partial additions to the engine stand-in's core classes made by the platform part
// (Runtime: placeholder filling for blank assets; Texture2D: JPG encoding, the loaded image's bytes as they are).
namespace UnityEngine
{
    public static partial class Runtime
    {
        /// <summary>Fills an object's serialized fields with placeholders (the rule at the top of Runtime.cs), children under owner.</summary>
        internal static void FillPlaceholders(object target, GameObject owner) => Fill(target, owner);

        /// <summary>A blank asset GameObject standing for a prefab (placeholder rule: it and its clones add missing components).</summary>
        internal static GameObject NewAssetPlaceholder(string name)
        {
            var go = new GameObject(name) { isAsset = true };
            placeholders.Add(go);
            return go;
        }
    }

    public partial class Texture2D
    {
        public byte[] EncodeToJPG() => EncodeToPNG();
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();
    }
}
