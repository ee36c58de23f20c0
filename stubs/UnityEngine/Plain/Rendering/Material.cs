// Stand-in for the Unity engine: Material, MaterialPropertyBlock and Shader; plain: material properties are kept by name id and read back, nothing is drawn.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        // Immutable maps: a set replaces the map, so a shallow copy (Instantiate) never shares changes with its source.
        private ImmutableDictionary<int, float> floats = ImmutableDictionary<int, float>.Empty;
        private ImmutableDictionary<int, Vector4> vectors = ImmutableDictionary<int, Vector4>.Empty;
        private ImmutableDictionary<int, Color> colors = ImmutableDictionary<int, Color>.Empty;
        private ImmutableDictionary<int, Texture> textures = ImmutableDictionary<int, Texture>.Empty;
        // Texture offset and scale are kept per texture property, as the engine's "_ST" vector.
        private ImmutableDictionary<int, Vector2> textureOffsets = ImmutableDictionary<int, Vector2>.Empty;
        private ImmutableDictionary<int, Vector2> textureScales = ImmutableDictionary<int, Vector2>.Empty;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>Copies the source's shader, name and every property.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = source.floats;
            vectors = source.vectors;
            colors = source.colors;
            textures = source.textures;
            textureOffsets = source.textureOffsets;
            textureScales = source.textureScales;
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats = floats.SetItem(nameID, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get(floats, nameID, 0f);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => colors = colors.SetItem(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get(colors, nameID, new Color(0f, 0f, 0f, 0f));

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => vectors = vectors.SetItem(nameID, value);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Get(vectors, nameID, new Vector4(0f, 0f, 0f, 0f));

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => textures = textures.SetItem(nameID, value);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get(textures, nameID, null);

        public void SetTextureOffset(string name, Vector2 value) => textureOffsets = textureOffsets.SetItem(Shader.PropertyToID(name), value);
        public Vector2 GetTextureOffset(string name) => Get(textureOffsets, Shader.PropertyToID(name), new Vector2(0f, 0f));
        public void SetTextureScale(string name, Vector2 value) => textureScales = textureScales.SetItem(Shader.PropertyToID(name), value);
        public Vector2 GetTextureScale(string name) => Get(textureScales, Shader.PropertyToID(name), new Vector2(1f, 1f));

        private static T Get<T>(ImmutableDictionary<int, T> values, int id, T fallback)
        {
            return values.TryGetValue(id, out T value) ? value : fallback;
        }
    }

    /// <summary>Only held by the game's instancing data; no member is used.</summary>
    public sealed class MaterialPropertyBlock
    {
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> ShadersByName = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>Each name gets its own id, the same on every call.</summary>
        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                if (!PropertyIds.TryGetValue(name, out int id))
                {
                    id = PropertyIds.Count + 1;
                    PropertyIds.Add(name, id);
                }
                return id;
            }
        }

        /// <summary>There is no shader library: each name stands for one shader, made on its first Find.</summary>
        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for a name it cannot find, but this stub makes and
            // keeps a shader for any name. A wrong name therefore still yields a usable shader
            // here.
            lock (ShadersByName)
            {
                if (!ShadersByName.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader(name);
                    ShadersByName.Add(name, shader);
                }
                return shader;
            }
        }
    }
}
