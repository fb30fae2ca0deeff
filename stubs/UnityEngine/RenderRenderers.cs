// Stand-in for the Unity engine: Renderer and its kinds (world bounds, shared and per-renderer materials), TextMesh, Font.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool[] own = new bool[0];   // slot holds this renderer's own copy (made by reading material)

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) { mats = new Material[1]; own = new bool[1]; } mats[0] = value; own[0] = false; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); own = new bool[mats.Length]; }
        }

        // Reading makes this renderer's own copy of the shared material, once.
        public Material material
        {
            get { if (mats.Length == 0) return null; Own(0); return mats[0]; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
        }

        void Own(int i)
        {
            if (mats[i] == null || own[i]) return;
            mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
            own[i] = true;
        }

        // World-space box around the renderer's geometry.
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

        internal Bounds MeshWorldBounds(Mesh mesh)
        {
            if ((object)mesh == null || mesh == null) return new Bounds(transform.position, Vector3.zero);
            Bounds local = mesh.bounds;
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 lo = local.min, hi = local.max;
            Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
            for (int k = 0; k < 8; k++)
            {
                var p = m.MultiplyPoint3x4(new Vector3((k & 1) == 0 ? lo.x : hi.x, (k & 2) == 0 ? lo.y : hi.y, (k & 4) == 0 ? lo.z : hi.z));
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal static Bounds PointsBounds(IList<Vector3> pts, float pad)
        {
            Vector3 min = pts[0], max = pts[0];
            foreach (var p in pts) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            return new Bounds((min + max) * 0.5f, max - min + Vector3.one * pad);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            var mf = GetComponent<MeshFilter>();
            return mf != null && mf.sharedMesh != null ? MeshWorldBounds(mf.sharedMesh) : base.WorldBounds();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        // No skinning here: the baked mesh is the bind pose.
        public void BakeMesh(Mesh mesh)
        {
            if ((object)mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
        }

        internal override Bounds WorldBounds() => sharedMesh != null ? MeshWorldBounds(sharedMesh) : base.WorldBounds();
    }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) throw new ArgumentOutOfRangeException(nameof(index));
            points[index] = position;
        }
        internal override Bounds WorldBounds() =>
            points.Length == 0 ? base.WorldBounds() : PointsBounds(points, Math.Max(startWidth, endWidth));
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; }
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Empty body here, unlike Unity, where it removes every point of the trail so that it
        /// starts again from the current position.
        /// </summary>
        public void Clear() { }
    }

    public sealed class Font : Object
    {
        internal Font() { name = ""; }
        internal Font(string name) { this.name = name; }

        Material mat;
        // The glyph atlas material; nothing is drawn, so its atlas is a small blank texture.
        public Material material
        {
            get
            {
                if (mat == null)
                    mat = new Material(Shader.Find("GUI/Text Shader"))
                    { name = "Font Material", mainTexture = new Texture2D(1, 1, TextureFormat.Alpha8, false) { name = "Font Texture" } };
                return mat;
            }
        }

        /// <summary>
        /// The size is ignored here and only the first name is kept, as the font's name, while
        /// Unity tries the names in order as fallbacks and uses size as the font's size.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
    }

    // A text mesh draws through a MeshRenderer on the same object, added with it.
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public Color color { get; set; } = Color.white;

        protected internal override void OnEngineAttach()
        {
            base.OnEngineAttach();
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }
}
