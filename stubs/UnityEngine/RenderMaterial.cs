// Stand-in for the Unity engine: Material (properties kept in dictionaries), Shader, GraphicsSettings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        internal readonly HashSet<string> props;
        internal readonly string colorProp, texProp;
        internal readonly int queue;

        Shader(string name, int queue, string colorProp, string texProp, params string[] props)
        {
            this.name = name; this.queue = queue; this.colorProp = colorProp; this.texProp = texProp;
            this.props = new HashSet<string>(props);
        }

        /// <summary>
        /// This is fixed at true, unlike Unity, which reports whether the current graphics device
        /// can run the shader.
        /// </summary>
        public bool isSupported => true;

        // The shaders this build has: the engine's built-in ones the game asks for and the
        // project's own. Any other name is absent, and Find answers null as the engine does.
        static readonly Dictionary<string, Func<Shader>> known = new Dictionary<string, Func<Shader>>
        {
            ["Standard"] = () => new Shader("Standard", 2000, "_Color", "_MainTex",
                "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_GlossMapScale", "_Metallic", "_MetallicGlossMap",
                "_BumpScale", "_BumpMap", "_Parallax", "_ParallaxMap", "_OcclusionStrength", "_OcclusionMap",
                "_EmissionColor", "_EmissionMap", "_DetailMask", "_DetailAlbedoMap", "_DetailNormalMap",
                "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite"),
            ["Sprites/Default"] = () => new Shader("Sprites/Default", 3000, "_Color", "_MainTex",
                "_MainTex", "_Color", "_RendererColor", "_Flip", "PixelSnap", "_AlphaTex", "_EnableExternalAlpha"),
            ["Universal Render Pipeline/Lit"] = () => new Shader("Universal Render Pipeline/Lit", 2000, "_BaseColor", "_BaseMap",
                "_BaseMap", "_BaseColor", "_MainTex", "_Color", "_Cutoff", "_Smoothness", "_Metallic", "_MetallicGlossMap",
                "_BumpScale", "_BumpMap", "_OcclusionStrength", "_OcclusionMap", "_EmissionColor", "_EmissionMap",
                "_Surface", "_Blend", "_Cull", "_SrcBlend", "_DstBlend", "_ZWrite"),
            ["Realm/Fur"] = () => new Shader("Realm/Fur", 2000, "_Color", "_MainTex",
                "_Color", "_MainTex", "_Scale", "_Strength", "_BellyColor", "_LegColor", "_LegHeight", "_Sheen",
                "_Glossiness", "_Metallic", "_EmissionColor"),
            ["Realm/Outline"] = () => new Shader("Realm/Outline", 2000, "_Color", "_MainTex", "_Color", "_Width"),
            ["GUI/Text Shader"] = () => new Shader("GUI/Text Shader", 3000, "_Color", "_MainTex", "_MainTex", "_Color"),
        };
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (name == null || !known.TryGetValue(name, out var make)) return null;
            if (found.TryGetValue(name, out var s) && s != null) return s;
            return found[name] = make();
        }
    }

    public class Material : Object
    {
        Shader sh;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int queue = -1;

        public Material(Shader shader)
        {
            if ((object)shader == null) throw new ArgumentNullException(nameof(shader), "Material needs a shader");
            sh = shader; name = "";
        }

        public Material(Material source)
        {
            if ((object)source == null) throw new ArgumentNullException(nameof(source));
            sh = source.sh; name = source.name;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in source.offsets) offsets[kv.Key] = kv.Value;
            foreach (var kv in source.scales) scales[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
            queue = source.queue;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader => sh;
        public bool enableInstancing { get; set; }
        public int renderQueue { get => queue >= 0 ? queue : sh.queue; set => queue = value; }

        public Color color { get => GetColor(sh.colorProp); set => SetColor(sh.colorProp, value); }
        public Texture mainTexture { get => GetTex(sh.texProp); set => SetTexture(sh.texProp, value); }
        public Vector2 mainTextureOffset { get => GetOffset(sh.texProp); set => SetTextureOffset(sh.texProp, value); }
        public Vector2 mainTextureScale { get => GetScale(sh.texProp); set => SetTextureScale(sh.texProp, value); }

        /// <summary>
        /// Unity answers from the shader's declared properties alone. This stub also answers true
        /// for any float, colour or texture name set on the material, even one the shader does not
        /// declare.
        /// </summary>
        public bool HasProperty(string name) =>
            name != null && (sh.props.Contains(name) || floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name));

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void SetFloat(string name, float value) { floats[name] = value; }
        /// <summary>
        /// An unset float falls back to a value picked by property name, whatever the shader: 0.5
        /// for smoothness and cutoff, 1 for bump scale, occlusion strength and source blend, else
        /// 0. Unity gives the shader's own declared default instead.
        /// </summary>
        public float GetFloat(string name)
        {
            if (floats.TryGetValue(name, out var f)) return f;
            switch (name)
            {
                case "_Glossiness": case "_Smoothness": case "_Cutoff": return 0.5f;
                case "_BumpScale": case "_OcclusionStrength": case "_SrcBlend": return 1f;
                default: return 0f;
            }
        }

        public void SetColor(string name, Color value) { colors[name] = value; }
        /// <summary>
        /// An unset colour is white for the shader's main colour property and black for a declared
        /// emission colour. Every other unset name, declared or not, gives transparent black,
        /// rather than the shader's declared default as in Unity.
        /// </summary>
        public Color GetColor(string name)
        {
            if (colors.TryGetValue(name, out var c)) return c;
            if (name == sh.colorProp && sh.props.Contains(name)) return Color.white;
            if (name == "_EmissionColor" && sh.props.Contains(name)) return Color.black;
            return new Color(0f, 0f, 0f, 0f);
        }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }

        Texture GetTex(string n) => textures.TryGetValue(n, out var t) ? t : null;
        Vector2 GetOffset(string n) => offsets.TryGetValue(n, out var v) ? v : Vector2.zero;
        Vector2 GetScale(string n) => scales.TryGetValue(n, out var v) ? v : Vector2.one;
    }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        // The built-in pipeline: no scriptable render pipeline asset is set.
        public static RenderPipelineAsset currentRenderPipeline => null;
    }

    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
