using UnityEngine;

namespace Realm {

/// <summary>
/// Bloom, grading and vignette — the second half of "why it looks cheap in
/// 3D" (the first half is Realm.Lighting).
///
/// Attach to the MainCamera. Uses Resources/RealmPost.shader.
/// </summary>
[RequireComponent(typeof(Camera))]
public class RealmPostFX : MonoBehaviour {

    // Inspector defaults. The threshold is overridden every frame by the time
    // of day; exposure, contrast and saturation come from Lighting and
    // RealmSettings in the shader, so the fields of those names are not read.
    public float threshold = 1.0f;
    /// <summary>Soft-threshold knee for the bloom prefilter.</summary>
    public float softKnee = 0.6f;
    /// <summary>Bloom strength, applied only while bloom is enabled.</summary>
    public float intensity = 0.75f;
    public float exposure = 1.32f;
    public float contrast = 1.08f;
    public float saturation = 1.10f;
    public float vignette = 0.8f;

    // Shadows toward cyan/blue, highlights pushed toward gold.
    public Color shadows = new Color(0.86f, 0.92f, 1.08f);
    public Color highlights = new Color(1.10f, 1.00f, 0.88f);

    Material mat;
    readonly RenderTexture[] chain = new RenderTexture[Iterations];
    const int Iterations = 5;

    // A burst of brightness, decaying at 1.5 per second. Additive into the
    // shader's exposure term — one float, one batch.
    public static float Flash;          // [0,1]; decays here

    void Awake() {
        // HDR lets source values go above 1, which the bloom threshold relies on.
        GetComponent<Camera>().allowHDR = true;
        var sh = Resources.Load<Shader>("RealmPost");
        if (sh != null && sh.isSupported) {
            mat = new Material(sh);
            // Created in code and not saved with the scene.
            mat.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    void Update() {                       // flash decays back toward 0
        // Unscaled time, so a flash still fades while the game is paused: 1 falls to 0 in about
        // 0.67 s.
        if (Flash > 0f) Flash = Mathf.Max(0f, Flash - Time.unscaledDeltaTime * 1.5f);
    }

    void OnRenderImage(RenderTexture src, RenderTexture dst) {
        bool bloom = RealmSettings.Bloom, grading = RealmSettings.ColourGrading;
        // No shader or both effects off: pass the image through unchanged.
        if (mat == null || (!bloom && !grading)) { Graphics.Blit(src, dst); return; }

        // Noon gets a higher bloom threshold than the other times of day.
        threshold = RealmSettings.TimeOfDay == 0 ? 1.35f : 1.0f;

        mat.SetFloat("_Threshold", threshold);
        mat.SetFloat("_SoftKnee", softKnee);
        // Bloom off keeps the grade but drops the glow.
        mat.SetFloat("_Intensity", bloom ? intensity : 0f);
        // The flash is added on top, so brightness still scales the base exposure only.
        mat.SetFloat("_Exposure", Lighting.Exposure * RealmSettings.Brightness + Flash);
        mat.SetFloat("_Contrast", Lighting.Contrast * RealmSettings.Contrast);
        mat.SetFloat("_Saturation", Lighting.Saturation * RealmSettings.Saturation);
        mat.SetFloat("_Vignette", RealmSettings.TimeOfDay == 0 ? vignette * 0.5f : vignette);   // halved at noon
        mat.SetFloat("_Grade", grading ? 1f : 0f);
        mat.SetFloat("_Filmic", 1f);
        mat.SetColor("_Shadows", shadows);
        mat.SetColor("_Highlights", highlights);

        mat.SetTexture("_SourceTex", src);

        // Downsample chain. Each level halves, so there are 4 mip levels → 5 textures.
        int w = src.width / 2, h = src.height / 2;
        var fmt = src.format;

        // chain[0] is the half-size prefilter target; every temporary goes into chain so the loop
        // at the end releases it.
        RenderTexture cur = RenderTexture.GetTemporary(w, h, 0, fmt);
        chain[0] = cur;
        Graphics.Blit(src, cur, mat, 0);

        int level = 1;
        // Bloom off: only the first downsample level is built (the chain is
        // still released in full below).
        int levels = bloom ? Iterations : 1;        // downsample passes
        for (; level < levels; level++) {
            w /= 2; h /= 2;
            // Stops on small targets; level then counts only the textures actually made.
            if (h < 2) break;
            chain[level] = RenderTexture.GetTemporary(w, h, 0, fmt);
            Graphics.Blit(cur, chain[level], mat, 1);
            cur = chain[level];
        }

        // Upsample back up, adding each level.
        level -= 2;
        for (; level >= 0; level--) {
            // Each pass writes back into the next larger level, which still holds its downsample,
            // so that level is added in.
            Graphics.Blit(cur, chain[level], mat, 2);
            cur = chain[level];
        }

        // Final composite to screen
        Graphics.Blit(cur, dst, mat, 3);

        // Cleared to null so the next frame's release skips levels it did not allocate.
        for (int i = 0; i < chain.Length; i++)
            if (chain[i] != null) { RenderTexture.ReleaseTemporary(chain[i]); chain[i] = null; }
    }
}

} // namespace Realm
