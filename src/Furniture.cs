/*
 * Builds one piece of house furniture for a spot id and tier under a holder transform. Build first
 * creates the shared materials once, then makes a "Piece" child and stores it in the static field
 * at, which every helper reads as the parent and as the frame for turning local offsets into world
 * positions. The helpers are therefore only meaningful during a Build call. On a spot's last tier
 * some ids swap to a single stock prop and return early. Otherwise a switch on the id lays out
 * primitives, props and lights, and the colliders under the piece are then destroyed.
 */
using System;
using UnityEngine;

namespace Realm
{
    /// <summary>Builds the house furniture pieces out of Mats.* geometry and stock props. Each spot has a list
    /// of tiers; the chosen tier decides materials and extra detail. Pieces are parented under their holder,
    /// turned to face the house interior, and have their colliders removed.</summary>
    public static class Furniture
    {
        // ---- bespoke prop shading: wood tones, marble, gold, cloth, dark backing and water -------

        static void Mats_()
        {
            // Each material is made only while its field is null, so the whole set is created on
            // the first Build and reused by every later piece.
            if (ghaf == null) ghaf = Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(1f,1f), new Color(1.25f,1.12f,0.95f), 0.35f, 1f);
            if (mangrove == null) mangrove = Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(1f,1f), new Color(0.7f,0.55f,0.45f), 0.45f, 1f);
            if (juniper == null) juniper = Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(1f,1f), new Color(1.05f,0.72f,0.55f), 0.5f, 1f);
            if (marble == null) marble = Mats.Surface(ProcTex.MarbleAlbedo, ProcTex.MarbleNormal, new Vector2(1f,1f), Color.white, 0.85f, 0.5f);
            // Gold is a new Material copied from the solid one, so the metallic and gloss values
            // are set only on the copy. HasProperty skips shaders that lack those inputs.
            if (gold == null) { gold = new Material(Mats.Solid(new Color(0.9f,0.72f,0.32f), 0.25f)); if (gold.HasProperty("_Metallic")) gold.SetFloat("_Metallic", 0.85f); if (gold.HasProperty("_Glossiness")) gold.SetFloat("_Glossiness", 0.8f); }
            if (cloth == null) cloth = Mats.Solid(new Color(0.72f,0.16f,0.14f), 0f);
            if (dark == null) dark = Mats.Solid(new Color(0.12f,0.1f,0.09f), 0f);
            if (water == null) water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(2f,2f), new Color(0.75f,1f,1f), 0.95f, 0.6f);
        }
        /// <summary>
        /// The root of the piece being built, reassigned by each Build; the shape, prop and light
        /// helpers all attach to it.
        /// </summary>
        static Transform at; static Material ghaf, mangrove, juniper, marble, gold, cloth, dark, water;

        static GameObject Box(Vector3 p, Vector3 s, Material m) => Mats.Surface(PrimitiveType.Cube, at, p, s, m);
        static GameObject Cyl(Vector3 p, Vector3 s, Material m) => Mats.Surface(PrimitiveType.Cylinder, at, p, s, m);
        static GameObject Ball(Vector3 p, Vector3 s, Material m) => Mats.Surface(PrimitiveType.Sphere, at, p, s, m);
        /// <summary>
        /// The euler is applied as local rotation after creation; (0,0,90) turns the capsule from
        /// upright to lying along local X.
        /// </summary>
        static GameObject Pill(Vector3 p, Vector3 s, Material m, Vector3 euler)
        { var g = Mats.Surface(PrimitiveType.Capsule, at, p, s, m); g.transform.localRotation = Quaternion.Euler(euler); return g; }

        /// <summary>
        /// Local offset p becomes a world point through the piece's rotation, and the piece's yaw
        /// is passed along. Example: piece at (10,0,5) with yaw 180 and p=(0.6,0.78,0) gives
        /// (9.4,0.78,5).
        /// </summary>
        static GameObject Prop(string key, Vector3 p, float size) => RealmArt.Prop(key, at, at.position + at.rotation * p, at.eulerAngles.y, size);

        /// <summary>
        /// The light is parented without keeping world pose, then placed at the world point from
        /// the same offset conversion that Prop uses.
        /// </summary>
        static void Lamp(Vector3 p, Color c, float range, float intensity)
        { var l = new GameObject("Light").AddComponent<Light>(); l.transform.SetParent(at, false); l.transform.position = at.position + at.rotation * p; l.type = LightType.Point; l.color = c; l.range = range; l.intensity = intensity; }

        /// <summary>
        /// Maps a tier to a wood: 0 or below gives ghaf, 1 gives mangrove, 2 or more gives juniper.
        /// </summary>
        static Material Wood(int opt) => opt <= 0 ? ghaf : opt == 1 ? mangrove : juniper;

        /// <summary>The stock prop some pieces swap to at their last tier — bookcase, weapon wall, dining set,
        /// rug, floor lantern, bed and throne. Returns null when the piece is built from geometry instead.</summary>
        static string Sculpt(string id, int opt) { var s = Array.Find(House.Spots, x => x.id == id); bool t = s != null && opt >= s.opts.Length - 1; return id == "book" && t ? "SHouseBookcase" : id == "trophy" && t ? "SHouseWeaponWall" : id == "table" && t ? "SHouseDining" : id == "rug" && t ? "SHouseRug" : id.StartsWith("lamp") && t ? "SHouseLanternFloor" : id == "bed" && t ? "SHouseBed" : id == "seat" && t ? "SHouseThrone" : null; }

        // ---------------------------------------------------------------------------------------------------
        public static void Build(string id, int opt, Transform holder)
        {
            // Must run before any material field is read below, because those fields start out
            // null.
            Mats_();
            at = new GameObject("Piece").transform; at.SetParent(holder, false); at.position = holder.position;
            Vector3 to = House.Center - holder.position; to.y = 0; // face the house interior so the "front" points the right way
            // Holders more than 6 units past the centre in +z get a fixed 180° yaw. All others
            // look horizontally toward the centre, e.g. a holder at centre+(4,0,0) faces -x.
            // Within about 0.32 units of the centre, the squared distance is 0.1 or less and
            // Vector3.back is used instead of a zero direction.
            at.rotation = holder.position.z - House.Center.z > 6f ? Quaternion.Euler(0, 180, 0) : Quaternion.LookRotation(to.sqrMagnitude > 0.1f ? to.normalized : Vector3.back);

            // Null unless the id has a stock swap and opt reaches the spot's last tier; an id
            // missing from House.Spots never swaps.
            var sculpt = Sculpt(id, opt);
            // If the stock prop fails to spawn, the code falls through to the geometry below.
            // Lamps get a warm point light, and the dining set gets a chandelier and a dallah.
            if (sculpt != null && Prop(sculpt, Vector3.zero, 1f) != null) { if (id.StartsWith("lamp")) Lamp(new Vector3(0, 1.5f, 0), new Color(1f, .75f, .45f), 7f, 1.6f); if (id == "table") { Prop("SHouseChandelier", new Vector3(0, 2.7f, 0), 1f); Prop("SHouseDallah", new Vector3(.6f, .78f, 0f), .8f); } return; }

            switch (id)
            {
                case "fire": // fireplace: stone hearth, posts and mantel around a cooking fire
                {
                    // Tier 0 uses a plain clay colour, tier 1 a rock surface and tier 2 or more
                    // marble. Tier 3 also gilds the mantel and adds two ball finials.
                    var stone = opt >= 2 ? marble : opt == 1 ? Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, Vector2.one, Color.white, .2f, 1.2f) : Mats.Solid(new Color(0.62f,0.42f,0.3f));
                    Box(new Vector3(0,0.15f,0), new Vector3(2.4f,0.3f,1.2f), stone);
                    Box(new Vector3(-1f,1f,-0.2f), new Vector3(0.4f,1.7f,0.8f), stone); Box(new Vector3(1f,1f,-0.2f), new Vector3(0.4f,1.7f,0.8f), stone);
                    Box(new Vector3(0,1.95f,-0.2f), new Vector3(2.6f,0.25f,0.95f), opt >= 3 ? gold : stone);
                    // Dark backing panel set behind the hearth posts, at z -0.55.
                    Box(new Vector3(0,1f,-0.55f), new Vector3(1.6f,1.7f,0.1f), dark);
                    // The fire gets a world position from the same local-to-world conversion that
                    // Prop uses.
                    CookingFire.Create(at, at.position + at.rotation * new Vector3(0,0.3f,-0.1f), true);
                    if (opt >= 3) foreach (float x in new[] { -1f, 1f }) Ball(new Vector3(x,2.25f,-0.2f), Vector3.one*0.25f, gold);
                    break;
                }
                case "bed": // wood frame; later tiers add posts and a canopy
                {
                    // Shifted by one tier, so tier 1 gets ghaf, tier 2 mangrove and tier 3
                    // juniper. Tier 0 ignores the frame and lays a capsule flat as a sleeping mat.
                    var frame = Wood(opt - 1);
                    if (opt == 0) { Pill(new Vector3(0,0.15f,0), new Vector3(1.3f,1.1f,0.35f), Mats.Solid(new Color(0.82f,0.7f,0.42f)), new Vector3(0,0,90)); }
                    else
                    {
                        Box(new Vector3(0,0.3f,0), new Vector3(1.6f,0.35f,2.4f), frame);
                        Box(new Vector3(0,0.55f,0.05f), new Vector3(1.45f,0.25f,2.2f), Mats.Solid(new Color(0.95f,0.93f,0.88f)));
                        Box(new Vector3(0,0.62f,-0.3f), new Vector3(1.5f,0.12f,1.4f), opt >= 3 ? cloth : Mats.Solid(new Color(0.3f,0.42f,0.55f)));
                        Pill(new Vector3(-0.35f,0.75f,0.9f), new Vector3(0.35f,0.3f,0.2f), Mats.Solid(Color.white), new Vector3(0,0,90));
                        Pill(new Vector3( 0.35f,0.75f,0.9f), new Vector3(0.35f,0.3f,0.2f), Mats.Solid(Color.white), new Vector3(0,0,90));
                        Box(new Vector3(0,0.85f,1.2f), new Vector3(1.7f,1.1f,0.12f), frame); // headboard
                    }
                    // Corner posts and a canopy at height 2.4 from tier 2; both turn gold and red
                    // cloth at tier 3.
                    if (opt >= 2) foreach (var (cx, cz) in new[] { (-0.78f,-1.15f), (0.78f,-1.15f), (-0.78f,1.15f), (0.78f,1.15f) })
                        Cyl(new Vector3(cx,1.2f,cz), new Vector3(0.12f,1.2f,0.12f), opt >= 3 ? gold : frame);
                    if (opt >= 2) Box(new Vector3(0,2.4f,0), new Vector3(1.8f,0.08f,2.5f), opt >= 3 ? cloth : Mats.Solid(new Color(0.85f,0.8f,0.7f)));
                    break;
                }
                case "book": // bookshelf case; a gold cornice from tier 2
                {
                    var wood = Wood(opt);
                    Box(new Vector3(0,1.1f,0), new Vector3(1.8f,2.2f,0.5f), wood);
                    Box(new Vector3(0,1.1f,-0.05f), new Vector3(1.6f,2f,0.42f), dark);
                    for (int s = 0; s < 4; s++) // shelf boards + a row of varied books per shelf
                    {
                        // Shelf boards sit at y 0.2, 0.7, 1.2 and 1.7, and each row of books
                        // stands 0.2 above its board.
                        float y = 0.2f + s * 0.5f;
                        Box(new Vector3(0,y,-0.05f), new Vector3(1.6f,0.05f,0.42f), wood);
                        for (int b = 0; b < 9; b++)
                        {
                            // The hue steps per book and per shelf and wraps at 1, e.g. shelf 1,
                            // book 2 gives 0.26+0.31=0.57. Book heights cycle 0.34, 0.38 and 0.42
                            // by b%3, and x runs from -0.7 to 0.66.
                            Color col = UnityEngine.Color.HSVToRGB((b*0.13f + s*0.31f)%1f, 0.45f, 0.55f);
                            Box(new Vector3(-0.7f + b*0.17f, y + 0.2f, -0.08f), new Vector3(0.12f, 0.34f + (b%3)*0.04f, 0.3f), Mats.Solid(col));
                        }
                    }
                    if (opt >= 2) Box(new Vector3(0,2.28f,-0.05f), new Vector3(1.9f,0.12f,0.55f), gold); // ornate cornice
                    break;
                }
                case "trophy": // wall panel with a skull on a gold stand for each boss killed (up to five)
                {
                    var wood = opt >= 1 ? juniper : ghaf;
                    Box(new Vector3(0,1.8f,0.1f), new Vector3(2.4f,1.4f,0.1f), wood);
                    if (opt >= 1) foreach (float y in new[] { 1.1f, 2.5f })
                        Box(new Vector3(0,y,0.05f), new Vector3(2.5f,0.08f,0.14f), gold);
                    // Without a game instance the count is 0. Otherwise it is clamped to 0..5, so
                    // five stands at 0.45 spacing reach from x -0.9 to 0.9.
                    var game = RealmGame.Instance; int kills = game != null ? Mathf.Clamp(game.bossKills, 0, 5) : 0;
                    // Max(1, kills) always shows at least one stand and skull, even with no kills.
                    for (int t = 0; t < Mathf.Max(1, kills); t++)
                    {
                        Cyl(new Vector3(-0.9f + t*0.45f, 1.5f, 0f), new Vector3(0.18f,0.03f,0.18f), gold);
                        Prop("Skull", new Vector3(-0.9f + t*0.45f, 1.55f, -0.05f), 0.3f);
                    }
                    break;
                }
                case "stand": // the hero on a pedestal — his real mesh, equipment-dressed
                {
                    Cyl(new Vector3(0,0.05f,0), new Vector3(0.9f,0.05f,0.9f), opt >= 1 ? gold : mangrove);
                    var h = Hero.Instance;
                    if (h != null)
                    {
                        // The mannequin sits 0.1 up, on top of the pedestal disc.
                        var body = new GameObject("Mannequin").transform; body.SetParent(at, false); body.localPosition = new Vector3(0, 0.1f, 0);
                        // The rig may come back null, in which case the idle loop is skipped.
                        var anim = RealmArt.Build(h.def.id.ToString(), body, 1f); if (anim != null) anim.Loop("idle", 0f);
                        // The slot lookup re-reads Hero.Instance each time it runs and yields null
                        // once the hero is gone.
                        GearVisuals.Attach(body.gameObject, h.def.id, s => Hero.Instance != null ? Hero.Instance.Equipped(s) : null);
                    }
                    break;
                }
                case "table": // low table; marble top and gold legs from tier 2
                {
                    // Tiers 0 and 1 use wood for the top and legs. From tier 2 the top is marble
                    // and the legs are gold. The squashed cylinder makes an oval 1.8 by 1.2 top.
                    var wood = opt >= 2 ? marble : Wood(opt);
                    Cyl(new Vector3(0,0.38f,0), new Vector3(1.8f,0.05f,1.2f), wood);
                    foreach (var (cx, cz) in new[] { (-0.6f,-0.35f), (0.6f,-0.35f), (-0.6f,0.35f), (0.6f,0.35f) })
                        Cyl(new Vector3(cx,0.18f,cz), new Vector3(0.1f,0.18f,0.1f), opt >= 2 ? gold : wood);
                    Prop("Lantern", new Vector3(0,0.42f,0), 0.35f);
                    Cyl(new Vector3(0.4f, 0.47f, 0.1f), new Vector3(0.18f,0.06f,0.18f), gold);
                    break;
                }
                case "seat": // bean bags at first, then a cushioned bench
                {
                    // The cushion colour depends on the tier. The back cushions use it scaled by
                    // 0.85, alpha included, e.g. (0.2,0.35,0.5,1) becomes
                    // (0.17,0.2975,0.425,0.85).
                    var ph = opt >= 2 ? new Color(.55f,.1f,.12f) : opt == 1 ? new Color(.2f,.35f,.5f) : new Color(.75f,.55f,.3f);
                    var cush = Mats.Solid(ph); var wood = Mats.Solid(ph * .85f);
                    if (opt == 0)
                        for (int s = 0; s < 3; s++) Ball(new Vector3(-.8f + s*.8f, .1f, 0), new Vector3(.72f,.2f,.72f), cush); // bean-bag seats
                    else
                    {
                        // The bench frame and backboard use Wood(opt), so tier 1 gets mangrove and
                        // tier 2 or more juniper.
                        Box(new Vector3(0,0.2f,0), new Vector3(2.8f,0.28f,0.95f), Wood(opt));
                        // Three seat and back pairs sit at x -0.9, 0 and 0.9, with each back
                        // cushion tilted 12° by its rotation.
                        for (int s = 0; s < 3; s++) { float ox = -0.9f + s*0.9f; Ball(new Vector3(ox,0.42f,-0.05f), new Vector3(0.86f,0.2f,0.8f), cush); Ball(new Vector3(ox,0.72f,0.36f), new Vector3(0.84f,0.6f,0.22f), wood).transform.localRotation = Quaternion.Euler(-12,0,0); }
                        Box(new Vector3(0,0.52f,0.48f), new Vector3(2.8f,0.7f,0.08f), Wood(opt));
                        if (opt >= 2) Box(new Vector3(0,0.08f,0), new Vector3(2.9f,0.04f,0.95f), gold);
                    }
                    break;
                }
                case "rug": // plain mat, then stripes; a gold border at tier 2
                {
                    // Colour and gold border test for opt == 2 exactly, while the stripes below
                    // test opt >= 1. The outer box, darkened to 0.75, shows as a border around the
                    // inner mat.
                    var col = opt == 2 ? new Color(0.55f,0.08f,0.1f) : opt == 1 ? new Color(0.62f,0.2f,0.12f) : new Color(0.78f,0.66f,0.45f);
                    Box(new Vector3(0,0.055f,0), new Vector3(3.6f,0.02f,2.4f), opt == 2 ? gold : Mats.Solid(col * 0.75f));
                    Box(new Vector3(0,0.065f,0), new Vector3(3.3f,0.02f,2.1f), Mats.Solid(col));
                    // Seven stripes at x from -1.35 to 1.35, laid just above the mat surface.
                    if (opt >= 1) for (int s = -3; s <= 3; s++) Box(new Vector3(s*0.45f,0.075f,0), new Vector3(0.14f,0.02f,1.7f), Mats.Solid(opt == 2 ? new Color(0.12f,0.2f,0.45f) : new Color(0.15f,0.12f,0.1f)));
                    break;
                }
                case "chest": // wooden chest, marble from tier 1, with gold bands and a lock plate
                {
                    // Body and lid share one material: juniper at tier 0, marble from tier 1. The
                    // gold bands and lock plate appear at every tier.
                    Box(new Vector3(0,0.4f,0), new Vector3(1.3f,0.8f,0.8f), opt >= 1 ? marble : juniper);
                    Pill(new Vector3(0,0.8f,0), new Vector3(0.8f,0.65f,0.8f), opt >= 1 ? marble : juniper, new Vector3(0,0,90));
                    foreach (float x in new[] { -0.45f, 0.45f })
                        Box(new Vector3(x,0.55f,0), new Vector3(0.08f,1.1f,0.84f), gold);
                    Box(new Vector3(0,0.6f,-0.42f), new Vector3(0.18f,0.22f,0.04f), gold);
                    break;
                }
                case "pool": // marble basin with rippling water; a gold rim from tier 1
                {
                    Cyl(new Vector3(0,0.25f,0), new Vector3(2.4f,0.25f,2.4f), marble);
                    // A cylinder's height is twice its y scale, so the basin top is at 0.5. The
                    // water disc, centred at 0.51, just covers it.
                    var w = Mats.Surface(PrimitiveType.Cylinder, at, Vector3.up * 0.51f, new Vector3(2.1f,0.02f,2.1f), water); w.AddComponent<WaterRipple>();
                    // The rim is a torus mesh and cannot come from a primitive, so it is assembled
                    // here and parented without keeping world pose.
                    if (opt >= 1) { var rim = new GameObject("Rim"); rim.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(1.2f,0.06f,48,8,1f); rim.AddComponent<MeshRenderer>().sharedMaterial = gold; rim.transform.SetParent(at,false); rim.transform.localPosition = new Vector3(0,0.52f,0); }
                    Lamp(new Vector3(0,0.8f,0), new Color(0.5f,0.9f,1f), 4f, 1.2f);
                    break;
                }
                case "portal": // two posts under a ring arch; marble posts and a gold arch from tier 1
                {
                    var posts = opt >= 1 ? marble : juniper;
                    foreach (float x in new[] { -1f, 1f })
                        Cyl(new Vector3(x,1.2f,0), new Vector3(0.3f,1.2f,0.3f), posts);
                    // The arch uses juniper at tier 0 and gold from tier 1. It sits at height 2.4
                    // above posts at x ±1 and is rotated 90° about X.
                    var arch = new GameObject("Arch"); arch.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(1f,0.12f,48,10,1f); arch.AddComponent<MeshRenderer>().sharedMaterial = opt >= 1 ? gold : posts;
                    arch.transform.SetParent(at,false); arch.transform.localPosition = new Vector3(0,2.4f,0); arch.transform.localRotation = Quaternion.Euler(90,0,0);
                    // A very thin cylinder turned 90° about X, filling the space between the
                    // posts.
                    Cyl(new Vector3(0,1.2f,0), new Vector3(1.7f,0.01f,2.2f), Mats.Solid(new Color(0.5f,0.8f,1f), 1.6f)).transform.localRotation = Quaternion.Euler(90,0,0); // a faint shimmer plane
                    Lamp(new Vector3(0,1.5f,-0.4f), new Color(0.5f,0.8f,1f), 5f, 1.4f);
                    break;
                }
                case "plant": // a potted tree, then a palm, then a fountain
                {
                    // Tier 0 is a clay pot with a small tree, tier 1 a palm, and every higher tier
                    // a fountain.
                    if (opt == 0) { Cyl(new Vector3(0,0.25f,0), new Vector3(0.6f,0.25f,0.6f), Mats.Solid(new Color(0.65f,0.38f,0.25f))); Prop("Tree", new Vector3(0,0.45f,0), 0.35f); }
                    else if (opt == 1) Prop("Palm", Vector3.zero, 0.7f);
                    else Prop("Fountain", Vector3.zero, 0.6f);
                    break;
                }
                default: // a lantern with a warm light, larger and brighter from tier 1
                    // Reached by any id with no case above, including lamp spots below their last
                    // tier.
                    Prop("Lantern", Vector3.zero, opt >= 1 ? 1f : 0.75f);
                    Lamp(new Vector3(0,2f,0), opt >= 1 ? new Color(1f,0.78f,0.4f) : new Color(1f,0.65f,0.35f), opt >= 1 ? 7f : 5f, opt >= 1 ? 1.6f : 1f);
                    break;
            }
            // Removes every collider in the piece's hierarchy, including those on props, lights'
            // siblings and the mannequin. Unity's Destroy takes effect at the end of the frame.
            foreach (var c in at.GetComponentsInChildren<Collider>()) UnityEngine.Object.Destroy(c);
        }
    }
}
