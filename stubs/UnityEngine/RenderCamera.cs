// Stand-in for the Unity engine: Camera (projection for a fixed screen), Light, RenderSettings, QualitySettings, Screen, SystemInfo.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 whatever the window, whereas Unity reports the real
        /// screen or window size. Camera.aspect and the screen-point conversions of a camera with
        /// no target texture use these figures.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        /// <summary>
        /// Setting this only stores the flag; no window changes mode as it would in Unity.
        /// </summary>
        public static bool fullScreen { get; set; } = true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Both strings are made here rather than read from the hardware as in Unity: the device
        /// name is a fixed text, and the processor type is the process architecture followed by the
        /// logical processor count, for example "X64 x8".
        /// </summary>
        public static string graphicsDeviceName => "Unity stand-in (no graphics device)";
        public static string processorType =>
            System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        float? aspectSet;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        // Width over height of the target, unless set.
        public float aspect { get => aspectSet ?? (float)PixelW / PixelH; set => aspectSet = value; }
        int PixelW => (object)targetTexture != null ? targetTexture.width : Screen.width;
        int PixelH => (object)targetTexture != null ? targetTexture.height : Screen.height;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var c in all)
                    if (c != null && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        protected internal override void OnEngineAttach() { base.OnEngineAttach(); all.Add(this); }
        protected internal override void OnEngineDestroy() { all.Remove(this); base.OnEngineDestroy(); }

        // Nothing is drawn; a solid-colour camera clears its target texture to the background.
        public void Render()
        {
            if ((object)targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture.Clear(backgroundColor);
        }

        Vector3 ToView(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - transform.position);
        float TanHalf => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Pixels from the bottom left; z is the distance in front of the camera (negative behind,
        // where a perspective point is mirrored through the screen centre).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float nx, ny;
            if (orthographic)
            {
                nx = v.x / (orthographicSize * aspect); ny = v.y / orthographicSize;
            }
            else
            {
                float z = Mathf.Abs(v.z) < 1e-7f ? (v.z < 0 ? -1e-7f : 1e-7f) : v.z;
                nx = v.x / (z * TanHalf * aspect); ny = v.y / (z * TanHalf);
            }
            return new Vector3((nx + 1f) * 0.5f * PixelW, (ny + 1f) * 0.5f * PixelH, v.z);
        }

        // A ray from the near plane through the given pixel.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / PixelW * 2f - 1f, ny = pos.y / PixelH * 2f - 1f;
            Quaternion r = transform.rotation;
            if (orthographic)
            {
                var o = transform.position + r * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(o, r * Vector3.forward);
            }
            var d = new Vector3(nx * TanHalf * aspect, ny * TanHalf, 1f);
            return new Ray(transform.position + r * (d * nearClipPlane), (r * d).normalized);
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;
    }
}
