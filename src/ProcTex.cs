using UnityEngine;

namespace Realm {

/// <summary>
/// Procedural PBR textures for the surfaces the world is made of.
///
/// Float colours everywhere — no <c>Color32</c> on this path, so no Mono-int32-to-byte
/// cast to fall into. We build these in C# rather than baking them into assets.
/// Runs once on first use; keep it off
/// <c>Awake</c> so assetless tooling never pays it.
/// </summary>
public static class ProcTex {

    public static Texture2D SandAlbedo    { get { Ensure(); return sandA; } }
    public static Texture2D SandNormal    { get { Ensure(); return sandN; } }
    public static Texture2D PavingAlbedo  { get { Ensure(); return paveA; } }
    public static Texture2D PavingNormal  { get { Ensure(); return paveN; } }
    public static Texture2D MudAlbedo   { get { Ensure(); return mudA; } }
    public static Texture2D MudNormal   { get { Ensure(); return mudN; } }
    public static Texture2D GrassAlbedo { get { Ensure(); return grassA; } }
    public static Texture2D GrassNormal { get { Ensure(); return grassN; } }
    public static Texture2D WaterAlbedo { get { Ensure(); return waterA; } }
    public static Texture2D WaterNormal { get { Ensure(); return waterN; } }
    public static Texture2D FacadeAlbedo   { get { Ensure(); return facadeA; } }
    public static Texture2D FacadeEmission { get { Ensure(); return facadeE; } }
    public static Texture2D SoftDot { get { Ensure(); return softDot; } }
    public static Texture2D Streak  { get { Ensure(); return streak; } }

    static Texture2D sandA, sandN, paveA, paveN;
    static Texture2D mudA, mudN, grassA, grassN, waterA, waterN;
    static Texture2D facadeA, facadeE;
    static Texture2D softDot, streak;
    static bool ready;

    static Texture2D marbleA, marbleN, woodA, woodN, tileA, tileN, rockA, rockN, metalA, metalN;
    static bool floorsReady;

    public static Texture2D MarbleAlbedo { get { EnsureFloors(); return marbleA; } }
    public static Texture2D MarbleNormal { get { EnsureFloors(); return marbleN; } }
    public static Texture2D WoodAlbedo   { get { EnsureFloors(); return woodA; } }
    public static Texture2D WoodNormal   { get { EnsureFloors(); return woodN; } }
    public static Texture2D TileAlbedo   { get { EnsureFloors(); return tileA; } }
    public static Texture2D TileNormal   { get { EnsureFloors(); return tileN; } }
    public static Texture2D RockAlbedo   { get { EnsureFloors(); return rockA; } }
    public static Texture2D RockNormal   { get { EnsureFloors(); return rockN; } }
    public static Texture2D MetalAlbedo  { get { EnsureFloors(); return metalA; } }
    public static Texture2D MetalNormal  { get { EnsureFloors(); return metalN; } }

    /// <summary>
    /// A painter for the procedural floor set. Writes straight into one array and
    /// uploads it with a single <c>SetPixels</c> call rather than one per texel.
    /// </summary>
    static Texture2D Paint(int n, System.Func<int, int, Color> f) {
        // The pixel array is row-major, y * n + x, the same layout as every height array passed
        // in.
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true);
        t.wrapMode = TextureWrapMode.Repeat;
        t.anisoLevel = 8;
        var px = new Color[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) px[y * n + x] = f(x, y);
        t.SetPixels(px);
        t.Apply(true);
        return t;
    }

    /// <summary>
    /// Floors beyond the base set: marble, wood, tile, rock and brushed metal.
    /// Everything tiles — at any scale from a pillar to a city — so the seamless
    /// family is the whole set.
    ///
    /// Height fields are built at 512.
    /// </summary>
    static void EnsureFloors() {
        // Set before building, as in Ensure: a failure partway through is not retried.
        if (floorsReady) return;
        floorsReady = true;
        const int N = 512;
        var h = new float[N * N];
        var vein = new float[N * N];

        // Marble: flat polished slabs with charcoal veins, laid two by two.
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++) {
                // u and v run over [0, 1), never reaching 1, so the first and last texel columns
                // do not repeat.
                float u = x / (float)N, v = y / (float)N;
                float warp = Tile(u, v, 2f) * 1.2f + Tile(u, v, 4f) * 0.5f + Tile(u, v, 16f) * 0.12f;
                float w = Mathf.Abs(Mathf.Sin((u * 2f + v * 1f + warp) * Mathf.PI));
                vein[y * N + x] = Mathf.Pow(1f - w, 14f) * 0.75f + Mathf.Pow(1f - Mathf.Abs(Mathf.Sin((u * 2f - v * 2f + warp * 0.8f) * Mathf.PI)), 40f) * 0.35f + Tile(u, v, 12f) * 0.08f;

                // Distance to the nearest slab edge on a 2 by 2 grid: 0 at an edge, 0.5 at a
                // slab's centre (u = 0.25 gives 0.5).
                float uu = Mathf.Min((u * 2f) % 1f, 1f - (u * 2f) % 1f);
                float vv = Mathf.Min((v * 2f) % 1f, 1f - (v * 2f) % 1f);
                // 0.006 of the texture is about 3 texels at 512, the grout width.
                float grout = Edge(0f, 0.006f, Mathf.Min(uu, vv));
                h[y * N + x] = grout * (0.92f + Tile(u, v, 32f) * 0.08f);
            }
        marbleA = Paint(N, (x, y) => {
            int i = y * N + x;
            int tx = Mathf.FloorToInt(x / (float)N * 2f), ty = Mathf.FloorToInt(y / (float)N * 2f);
            int tileId = tx + ty * 2;
            // Checkerboard: slabs whose grid x + y is odd get the darker stone.
            bool alt = ((Mathf.FloorToInt(x / (float)N * 2f) + Mathf.FloorToInt(y / (float)N * 2f)) & 1) == 1;
            var cool = new Color(0.86f, 0.83f, 0.78f);
            // pale stone, varied per slab; alternate slabs are darker
            var stone = Color.Lerp(cool, new Color(0.98f, 0.97f, 0.94f), Tile(x / (float)N, y / (float)N, 6f) * 0.6f + Hash(tileId, 77) * 0.4f);
            if (alt) stone = Color.Lerp(stone, new Color(0.62f, 0.58f, 0.52f), 0.55f);
            // Clamped because the weighted vein sum can go above 1.
            var sl = Color.Lerp(stone, new Color(0.5f, 0.47f, 0.43f), Mathf.Clamp01(vein[i]));
            var grout2 = new Color(0.55f, 0.52f, 0.48f);
            return Color.Lerp(grout2, sl, h[i]);
        });
        marbleN = Normal(N, h, 1.2f);

        // Wood: boards of oak with grain.
        var grain = new float[N * N];
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++) {
                float u = x / (float)N, v = y / (float)N;
                // Each of the 8 board rows (64 px each at 512) gets its own along-board offset, so
                // the end joints do not line up across rows.
                float stripe = Hash(Mathf.FloorToInt(v * 8f), 3) * 0.7f;
                float along = (u + stripe) % 1f;
                float gap = Mathf.Min((v * 8f) % 1f, 1f - (v * 8f) % 1f);
                float end = Mathf.Min((along * 2f) % 1f, 1f - (along * 2f) % 1f);
                // 0.04 softens the long seams between rows; 0.012 is the narrower butt joint, two
                // per row across the texture.
                float board = Edge(0f, 0.04f, gap) * Edge(0f, 0.012f, end);
                float g = Mathf.Sin((v * 8f * 18f + Tile(u, v, 4f) * 6f + Tile(u, v, 16f)) * Mathf.PI) * 0.5f + 0.5f;
                grain[y * N + x] = g;
                h[y * N + x] = board * (0.85f + g * 0.15f);
            }
        woodA = Paint(N, (x, y) => {
            int i = y * N + x;
            int board = Mathf.FloorToInt(y / (float)N * 8f);
            float c = 0.85f + Hash(board, 11) * 0.3f; // each board a different oak
            var oak = Color.Lerp(new Color(0.55f, 0.38f, 0.22f), new Color(0.72f, 0.52f, 0.32f), grain[i]) * c;
            oak.a = 1f;
            return Color.Lerp(new Color(0.18f, 0.12f, 0.08f), oak, h[i]); // dark seam
        });
        woodN = Normal(N, h, 2.2f);

        // Tile: small square ceramic units in a warm cream glaze.
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++) {
                // 4 by 4 units, 128 px each at 512.
                float u = x / (float)N * 4f, v = y / (float)N * 4f;
                float cu = Mathf.Min(u % 1f, 1f - (u % 1f));
                float cv = Mathf.Min(v % 1f, 1f - (v % 1f));
                float grout = Mathf.Min(cu, cv) + (Tile(x / (float)N, y / (float)N, 32f) - 0.5f) * 0.012f;
                // a chip here and there, and a pinpoint kiln-fleck in the glaze
                h[y * N + x] = Edge(0f, 0.035f, grout) * (0.88f + Tile(x / (float)N, y / (float)N, 24f) * 0.12f)
                             - (Hash(x, y) > 0.985f ? 0.15f : 0f);
            }
        tileA = Paint(N, (x, y) => {
            int i = y * N + x;
            int qx = Mathf.FloorToInt(x / (float)N * 4f), qy = Mathf.FloorToInt(y / (float)N * 4f);
            // one warm cream around a shade so the eye finds the unit itself
            var glaze = Color.Lerp(new Color(0.80f, 0.68f, 0.50f), new Color(0.92f, 0.82f, 0.64f),
                        Hash(qx + 40, qy + 7) * 0.7f + Tile(x / (float)N, y / (float)N, 12f) * 0.3f);
            return Color.Lerp(new Color(0.42f, 0.36f, 0.30f), glaze, Mathf.Clamp01(h[i]));
        });
        tileN = Normal(N, h, 2.6f);

        // Rock: weathered stone, cellular pebbles with pitted faces.
        var cell2 = new float[N * N];
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++) {
                Cells(x / (float)N * 6f, y / (float)N * 6f, 6, out float edge, out float id);
                float pit = Tile(x / (float)N, y / (float)N, 32f) * 0.18f + Tile(x / (float)N, y / (float)N, 64f) * 0.1f;
                // The per-pebble id term lifts whole pebbles unevenly, so the normal map shows
                // steps between neighbours.
                h[y * N + x] = Edge(0f, 0.09f, edge) * (0.72f + pit) + id * 0.08f;
                cell2[y * N + x] = id;
            }
        rockA = Paint(N, (x, y) => {
            int i = y * N + x;
            // greys and buffs, varied per pebble
            var ochre = Color.Lerp(new Color(0.50f, 0.47f, 0.43f), new Color(0.72f, 0.68f, 0.60f), cell2[i]);
            ochre = Color.Lerp(ochre, new Color(0.38f, 0.36f, 0.33f), Tile(x / (float)N, y / (float)N, 16f) * 0.35f);
            // The 1.2 gain brightens faces up to full before the clamp; only the joint darkens
            // toward the shadow colour.
            return Color.Lerp(new Color(0.16f, 0.15f, 0.13f), ochre, Mathf.Clamp01(h[i] * 1.2f));
        });
        rockN = Normal(N, h, 4f);

        // Metal: brushed panels with a soft sheen.
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++) {
                float u = x / (float)N, v = y / (float)N;
                // Hash(x / 2, y) repeats over pairs of columns, giving short horizontal brush
                // marks.
                float grind = Tile(u, v * 4f, 32f) * 0.25f + Hash(x / 2, y) * 0.08f;
                Cells(u * 5f, v * 5f, 5, out float edge, out float _);
                float fold = Edge(0f, 0.35f, edge);
                // The height stays above 0.55, so the albedo lerps only in the upper part of the
                // range toward white.
                h[y * N + x] = 0.55f + fold * 0.3f + grind;
            }
        metalA = Paint(N, (x, y) => {
            float l = h[y * N + x];
            float sheen = Tile(x / (float)N, y / (float)N, 6f);
            var steel = Color.Lerp(new Color(0.72f, 0.72f, 0.72f), Color.white, Mathf.Clamp01(l));
            return Color.Lerp(steel, steel * 0.82f, Edge(0.55f, 0.85f, sheen) * 0.6f);
        });
        metalN = Normal(N, h, 1.6f);
    }

    static void Ensure() {
        if (ready) return;
        // The flag is set before building, so a throw partway through leaves it set and the build
        // is never retried; getters then return whatever was assigned.
        ready = true;

        // Size is fixed by the settings at the first call only; changing detail or quality
        // afterwards does not rebuild these textures.
        int n = RealmSettings.DetailTextures && RealmSettings.Quality >= 2 ? 512 : 256;

        // ---- Sand: dune ripples with grit.
        // Seamlessness lives in Tile, which makes every frequency a whole number
        // of periods across; a frequency that fits neatly into the texture size is
        // not the same thing.
        var h = new float[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                // The ripple's 9 is a whole number of periods, so it meets itself at the edge like
                // the Tile terms.
                float u = x / (float)n, v = y / (float)n;
                float ripple = Mathf.Sin((u * 9f + Tile(u, v, 4f) * 0.6f) * Mathf.PI * 2f) * 0.5f + 0.5f;
                float grit = Hash(x, y) * 0.35f + Tile(u, v, 32f) * 0.25f;
                h[y * n + x] = ripple * 0.55f + grit;
            }
        sandA = Albedo(n, h, new Color(0.78f, 0.60f, 0.40f), new Color(0.95f, 0.78f, 0.55f), 0.35f);
        sandN = Normal(n, h, 1.6f);

        // ---- Paving: stone units with recessed joints. Height built from cell
        // distance so the dark grout line is a real seam, not a painted one.
        var ph = new float[n * n];
        var tInset = new float[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                float u = x / (float)n * 4f, v = y / (float)n * 4f;
                // Period 4 matches the times-4 scaling of u and v, so joints continue across the
                // wrap.
                Cells(u, v, 4, out float edge, out float id);
                // deep joints, softly rounded; a faint grain keeps it short of perfect
                float joint = Edge(0f, 0.08f, edge);
                ph[y * n + x] = joint * (0.75f + Tile(x / (float)n, y / (float)n, 16f) * 0.25f) + Hash(x, y) * 0.05f;
                // per-unit shade
                tInset[y * n + x] = id;
            }
        paveA = new Texture2D(n, n, TextureFormat.RGBA32, true);
        paveA.wrapMode = TextureWrapMode.Repeat;
        paveA.anisoLevel = 4;
        var pc = new Color[n * n];
        for (int i = 0; i < pc.Length; i++) {
            // sandstone unit, warm cream, with a dark joint between units
            var stone = Color.Lerp(new Color(0.72f, 0.65f, 0.55f), new Color(0.90f, 0.83f, 0.72f), tInset[i]);
            // A low height (the joint) goes toward the dark grout colour; the unit face keeps its
            // own shade.
            pc[i] = Color.Lerp(new Color(0.38f, 0.33f, 0.28f), stone, ph[i]);
        }
        paveA.SetPixels(pc);
        paveA.Apply(true);
        paveN = Normal(n, ph, 3.5f);

        // ---- Mud: parched, cracked ground
        var mu = new float[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                Cells(x / (float)n * 5f, y / (float)n * 5f, 5, out float e, out float _);
                mu[y * n + x] = Edge(0f, 0.05f, e) * 0.85f + Tile(x / (float)n, y / (float)n, 24f) * 0.15f;
            }
        mudA = Albedo(n, mu, new Color(0.22f, 0.17f, 0.13f), new Color(0.52f, 0.42f, 0.33f), 0f);
        mudN = Normal(n, mu, 3f);

        // ---- Grass: clumps and blades — so far away it blurs to green
        var gr = new float[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                float u = x / (float)n, v = y / (float)n;
                float clump = Tile(u, v, 6f) * 0.45f + Tile(u, v, 18f) * 0.25f;
                // y / 3 stretches each hash value over three rows, making short vertical blades.
                float blade = Hash(x, y / 3) * 0.3f;
                gr[y * n + x] = clump + blade;
            }
        grassA = Albedo(n, gr, new Color(0.12f, 0.22f, 0.08f), new Color(0.42f, 0.60f, 0.22f), 0.2f);
        grassN = Normal(n, gr, 2.2f);

        // ---- Water: a calm pool, faint caustic web
        var wa = new float[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                float u = x / (float)n, v = y / (float)n;
                // The +0.3 shift keeps the second layer off the first; the sine's 8 is whole, so
                // it still wraps.
                wa[y * n + x] = Tile(u, v, 5f) * 0.5f + Tile(u + 0.3f, v, 11f) * 0.3f + Mathf.Sin((u + v) * Mathf.PI * 8f) * 0.1f + 0.1f;
            }
        waterA = Albedo(n, wa, new Color(0.05f, 0.16f, 0.20f), new Color(0.16f, 0.36f, 0.40f), 0f);
        waterN = Normal(n, wa, 1.4f);

        // ---- Facade: 8 floors by 4 bays of windows, each lit independently.
        // A tall, narrow wall gets a texture of its own — aspect-matched, and
        // deep enough in storeys that the city reads as buildings rather than
        // as rows.
        facadeA = new Texture2D(128, 256, TextureFormat.RGBA32, true);
        facadeA.wrapMode = TextureWrapMode.Repeat;
        facadeA.anisoLevel = 4;
        facadeE = new Texture2D(128, 256, TextureFormat.RGBA32, true);
        facadeE.wrapMode = TextureWrapMode.Repeat;
        facadeE.anisoLevel = 4;
        var fa = new Color[128 * 256];
        var fe = new Color[128 * 256];
        // The aspect is 1:2, so 8 floors of 32 px stack over 4 bays of 32 px.
        for (int y = 0; y < 256; y++)             // v: 0..1 up the wall, one floor per 32 px
            for (int x = 0; x < 128; x++) {       // u: across it, one bay per 32 px
                // Most of the lights are out: a city is mostly dark at night, and
                // a wall that is lit everywhere reads as a diagram.
                int floor = y / 32, bay = x / 32;
                int wx = x % 32, wy = y % 32;
                // Leaves a 24 by 22 px pane in each 32 px cell: 4 px at the sides, 5 below and
                // above.
                bool wall = wx < 4 || wx > 27 || wy < 5 || wy > 26; // frame around each window
                // One hash per window, so the whole pane is lit or dark together. About 28% come
                // out warm (over 0.72), 12% cool, and the rest dark.
                float lit = Hash(bay * 7 + 3, floor * 13 + 1);
                var glass = Color.Lerp(new Color(0.08f, 0.12f, 0.16f), new Color(0.20f, 0.28f, 0.34f), wy / 32f);
                Color glow = lit > 0.72f ? new Color(1f, 0.78f, 0.45f)
                           : lit > 0.60f ? new Color(0.6f, 0.8f, 1f)
                           : Color.black;
                fa[y * 128 + x] = wall ? new Color(0.78f, 0.74f, 0.68f)
                                       : Color.Lerp(glass, glow, glow.maxColorComponent > 0 ? 0.55f : 0f);
                // Emission is black on the frame and on unlit panes, so only lit glass glows.
                fe[y * 128 + x] = wall ? Color.black : glow * 0.9f;
            }
        facadeA.SetPixels(fa);
        facadeA.Apply(true);
        facadeE.SetPixels(fe);
        facadeE.Apply(true);

        softDot = Dot(64);
        streak = StreakTex(64, 16);
    }

    // ------------------------------------------------------------------ helpers

    static Texture2D Albedo(int n, float[] h, Color dark, Color light, float speckle) {
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true);
        t.wrapMode = TextureWrapMode.Repeat;
        t.anisoLevel = 4;
        var px = new Color[n * n];
        for (int i = 0; i < px.Length; i++) {
            float v = Mathf.Clamp01(h[i]);
            var c = Color.Lerp(dark, light, v);
            // Chosen by texel index, so about 1.5% of texels darken by the speckle factor; zero
            // skips it.
            if (speckle > 0 && Hash(i, 7) > 0.985f) c *= (1f - speckle); // occasional pebble
            px[i] = c;
        }
        t.SetPixels(px);
        t.Apply(true);
        return t;
    }

    /// <summary>Tangent-space normal from a height field, wrapping at the edges.</summary>
    static Texture2D Normal(int n, float[] h, float strength) {
        // Linear (no sRGB), because the channels hold vector components, not colours.
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true, true); // linear: it's data
        t.wrapMode = TextureWrapMode.Repeat;
        t.anisoLevel = 4;
        var px = new Color[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                // Neighbours wrap, so the normals match across the seam the same way the height
                // does.
                float l = h[y * n + ((x + n - 1) % n)], r = h[y * n + ((x + 1) % n)];
                float d = h[((y + n - 1) % n) * n + x], u = h[((y + 1) % n) * n + x];
                // A flat field gives (0, 0, 1), stored as (0.5, 0.5, 1). A larger strength
                // steepens the same slopes.
                var nrm = new Vector3((l - r) * strength, (d - u) * strength, 1f).normalized;
                px[y * n + x] = new Color(nrm.x * 0.5f + 0.5f, nrm.y * 0.5f + 0.5f, nrm.z * 0.5f + 0.5f, 1f);
            }
        t.SetPixels(px);
        t.Apply(true);
        return t;
    }

    static Texture2D Dot(int n) {
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true);
        t.wrapMode = TextureWrapMode.Clamp;
        // For n = 64 the centre is 31.5, between texels, so the dot is symmetric; d reaches 1 at
        // the inscribed circle and corners are 0.
        float c = (n - 1) / 2f;
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                float a = Mathf.Clamp01(1f - d);
                // Squaring makes the falloff soft toward the rim.
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a * a));
            }
        t.Apply(true);
        return t;
    }

    static Texture2D StreakTex(int w, int hgt) {
        var t = new Texture2D(w, hgt, TextureFormat.RGBA32, true);
        t.wrapMode = TextureWrapMode.Clamp;
        for (int y = 0; y < hgt; y++)
            for (int x = 0; x < w; x++) {
                // Dividing by w - 1 and hgt - 1 makes u and v reach exactly 0 and 1, so alpha is 0
                // at both ends and peaks on the centre line.
                float u = x / (float)(w - 1), v = y / (float)(hgt - 1);
                float a = Mathf.Sin(u * Mathf.PI) * Mathf.Pow(1f - Mathf.Abs(v * 2f - 1f), 2f);
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        t.Apply(true);
        return t;
    }

    /// <summary>
    /// Smoothstep. e0 and e1 must differ, or the divide gives infinity or NaN.
    /// </summary>
    static float Edge(float e0, float e1, float x) {
        float t = Mathf.Clamp01((x - e0) / (e1 - e0));
        return t * t * (3f - 2f * t);
    }

    /// <summary>
    /// Value noise with a whole number of periods across the tile — so it wraps, and
    /// a frequency that doesn't fit into the texture size is not the same thing.
    /// It is the difference between ground that tiles and ground with a
    /// photocopier's mark on it.
    /// </summary>
    static float Tile(float u, float v, float freq) {
        float x = u * freq, y = v * freq;
        int xi = Mathf.FloorToInt(x), yi = Mathf.FloorToInt(y);
        float xf = x - xi, yf = y - yi;
        // Wrapping only holds when freq is a whole number: with 4.5 the period rounds to 5 (or 4),
        // and the lattice no longer meets itself at u = 1.
        int per = Mathf.RoundToInt(freq);
        float h00 = Hash(Mod(xi, per), Mod(yi, per)), h10 = Hash(Mod(xi + 1, per), Mod(yi, per));
        float h01 = Hash(Mod(xi, per), Mod(yi + 1, per)), h11 = Hash(Mod(xi + 1, per), Mod(yi + 1, per));
        // Smoothstep on the fractions, so the slope is zero at lattice points and no grid creases
        // show.
        xf = xf * xf * (3f - 2f * xf);
        yf = yf * yf * (3f - 2f * yf);
        return Mathf.Lerp(Mathf.Lerp(h00, h10, xf), Mathf.Lerp(h01, h11, xf), yf);
    }

    /// <summary>Worley/cellular: half the gap between nearest and second-nearest feature point, per cell. Wraps.</summary>
    static void Cells(float x, float y, int period, out float edge, out float id) {
        int cx = Mathf.FloorToInt(x), cy = Mathf.FloorToInt(y);
        // 9 starts above any distance reachable in the 3x3 neighbourhood (at most about 2.9), so
        // the first two points always replace it.
        float f1 = 9, f2 = 9, cid = 0;
        for (int oy = -1; oy <= 1; oy++)
            for (int ox = -1; ox <= 1; ox++) {
                int gx = cx + ox, gy = cy + oy;
                // Feature points stay within 0.15..0.85 of their cell, which keeps cells from
                // collapsing into slivers.
                float px = gx + 0.15f + Hash(Mod(gx, period), Mod(gy, period)) * 0.7f;
                float py = gy + 0.15f + Hash(Mod(gx, period) + 31, Mod(gy, period) + 17) * 0.7f;
                float d = Mathf.Sqrt((x - px) * (x - px) + (y - py) * (y - py));
                if (d < f1) { f2 = f1; f1 = d; cid = Hash(Mod(gx, period) + 5, Mod(gy, period) + 9); }
                else if (d < f2) f2 = d;
            }
        // Zero on a boundary between two cells and growing toward cell centres; callers feed it to
        // Edge to get joints and cracks.
        edge = (f2 - f1) * 0.5f;
        id = cid;
    }

    /// <summary>
    /// Keeps the result in [0, m) for negative a too: Mod(-1, 4) is 3, where plain % would give -1.
    /// </summary>
    static int Mod(int a, int m) => ((a % m) + m) % m;

    /// <summary>
    /// Integer lattice hash to [0, 1]. Only the low 24 bits are used, so 0xFFFFFF maps to exactly
    /// 1.0.
    /// </summary>
    static float Hash(int x, int y) {
        // Multiplications are meant to wrap; unchecked keeps this true even under a checked build.
        unchecked {
            uint h = (uint)(x * 374761393 + y * 668265263);
            h = ((h ^ (h >> 13)) * 1274126177u);
            h ^= h >> 16;
            return (h & 0xFFFFFF) / 16777215f;
        }
    }
}

} // namespace Realm
