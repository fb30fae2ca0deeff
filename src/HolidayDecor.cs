/*
 * Builds one tree of decoration objects for the holiday reported by Holidays.Current, then keeps a
 * few scene-wide effects in step with it each frame. Rebuild creates the single component on first
 * use and calls Build. Build discards the previous root and seeds Random from the holiday. It then
 * walks a list of town spots and calls the builders for that holiday; they hang all their objects
 * under root through Prim and Glow. Ring places poles and yields the gaps between them, and Strand
 * hangs items along each gap. LateUpdate rebuilds when the holiday changes, and Pumpkin and Dress
 * are static so other code can dress enemies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Procedural holiday decorations. Around every town it builds strands of
    /// lanterns or lights between poles, crescents, a tree with presents,
    /// pumpkins and bats, or bunting and a flag, depending on the current
    /// holiday. Snow, a sky moon, fog tints and fireworks follow the hero.
    ///
    /// A single instance is kept; when the current holiday changes the whole
    /// tree is destroyed and rebuilt.
    /// </summary>
    public class HolidayDecor : MonoBehaviour
    {
        /// <summary>
        /// The one live instance, created lazily by Rebuild; Fireworks silently does nothing while
        /// it is null.
        /// </summary>
        private static HolidayDecor inst;
        /// <summary>
        /// The holiday the current tree was built for. LateUpdate compares it with Holidays.Current
        /// every frame to detect a change.
        /// </summary>
        private static Holiday built;
        /// <summary>
        /// Parent of everything Build creates, so destroying it removes the whole display; hats and
        /// pumpkins from Dress are parented to enemies instead and are not affected.
        /// </summary>
        private Transform root;
        /// <summary>
        /// Set only when Christmas builds snowfall and otherwise null, which LateUpdate checks
        /// before moving it.
        /// </summary>
        private ParticleSystem snow;
        /// <summary>
        /// Set only by SkyMoon, for Ramadan and both Eids; LateUpdate repositions it each frame.
        /// </summary>
        private Transform moon;
        /// <summary>
        /// Time.time after which LateUpdate may launch the next automatic firework show.
        /// </summary>
        private float nextFirework;
        /// <summary>
        /// Filled by Bats with every bat transform and emptied on each rebuild.
        /// </summary>
        private readonly List<Transform> bats = new List<Transform>();
        /// <summary>
        /// Centre of every decorated spot, recorded for every holiday; LateUpdate searches it for a
        /// town near the hero to launch fireworks over.
        /// </summary>
        private readonly List<Vector3> towns = new List<Vector3>();

        /// <summary>
        /// Public entry point; safe to call repeatedly, since each call throws away the old display
        /// before building the new one.
        /// </summary>
        public static void Rebuild()
        {
            Holiday h = Holidays.Current;
            if (inst == null) inst = new GameObject("Holiday Decor").AddComponent<HolidayDecor>();
            inst.Build(h);
        }

        /// <summary>
        /// Resets all per-holiday state first, so nothing from the previous holiday survives a
        /// rebuild.
        /// </summary>
        void Build(Holiday h)
        {
            // Unity's Destroy takes effect at the end of the frame, so the old objects linger for
            // that frame alongside the new ones.
            if (root != null) Destroy(root.gameObject);
            bats.Clear(); towns.Clear(); snow = null; moon = null;
            // Recorded before the early return, so a switch to None still updates built and
            // LateUpdate stops calling Rebuild.
            built = h;
            if (h == Holiday.None) return;
            root = new GameObject("Holiday " + h).transform;
            root.SetParent(transform, false);
            // Seeding from the holiday makes every Random.Range in the builders (present sizes,
            // pumpkin sizes, bat orbits) come out the same on each rebuild of the same holiday.
            Random.InitState(1700 + (int)h);

            // Each entry is a centre and a radius; the radius sets where the pole ring, pumpkins
            // and balloons go, and where the tree and flag are offset to.
            var spots = new List<(Vector3 c, float r)>
            {
                (Vector3.zero, 12.5f), (Regions.CastleCenter+new Vector3(0,0,-22f),11),
                (Regions.CornicheCenter + new Vector3(10,0,9),9),
                (Regions.AlAinCenter + new Vector3(0,0,-26),9),
                (Regions.LakeCenter,15), (TouristClub.Camp+new Vector3(0,0,10),8)
            };
            // Every frontier camp gets a radius-9 spot of its own, appended after the fixed ones.
            foreach (var f in Frontier.All) spots.Add((f.Camp, 9));

            foreach (var (c, r) in spots)
            {
                // Recorded before the switch, so a holiday with no case still lists the town for
                // fireworks.
                towns.Add(c);
                switch (h)
                {
                    // The crescent is placed 7.5 above c's own height, not above the terrain;
                    // Crescent works out its pole length from the ground itself.
                    case Holiday.Ramadan:
                        Lanterns(c, r); Crescent(c + Vector3.up * 7.5f, 1.2f); break;
                    case Holiday.EidAlFitr:
                    case Holiday.EidAlAdha:
                        Lights(c, r, new[] { new Color(1f, .82f, .3f), new Color(.2f, .85f, .5f), Color.white });
                        Balloons(c, r); Crescent(c + Vector3.up * 7.5f, 1.2f); break;
                    case Holiday.Christmas:
                        Lights(c, r, new[] { new Color(1f, .15f, .15f), new Color(.15f, .85f, .3f), new Color(1f, .85f, .4f) });
                        // The tree sits off-centre: for the origin spot, r = 12.5 gives an offset
                        // of (6.875, 0, 4.375).
                        Tree(c + new Vector3(r * .55f, 0, r * .35f)); break;
                    case Holiday.Halloween:
                        Pumpkins(c, r); Bats(c); break;
                    case Holiday.NationalDay:
                        // The flag goes to the opposite diagonal from the tree, at (-r/2, 0, r/2)
                        // from the centre.
                        Bunting(c, r); Flag(c + new Vector3(-r * .5f, 0, r * .5f)); break;
                }
            }

            // These are placed once per build, not per spot, at fixed coordinates.
            if (h == Holiday.Ramadan) { Cannon(Regions.CastleCenter + new Vector3(-9, 0, -30)); IftarTable(new Vector3(-4, 0, -9)); }
            // The sky moon is a single object shared by the three holidays that use a crescent.
            if (h == Holiday.Ramadan || h == Holiday.EidAlFitr || h == Holiday.EidAlAdha) SkyMoon();
            if (h == Holiday.Christmas) Snow();
        }

        /// <summary>
        /// Drops a point onto the terrain surface, ignoring its own y.
        /// </summary>
        static Vector3 G(Vector3 p) { return new Vector3(p.x, DuneTerrain.Height(p.x, p.z), p.z); }

        /// <summary>
        /// Every decoration primitive goes through here, so each one is parented to root and none
        /// casts shadows.
        /// </summary>
        GameObject Prim(PrimitiveType t, Vector3 world, Vector3 scale, Color c, float emission = 0)
        {
            GameObject o = Mats.Prim(t, root, world, scale, c, emission);
            o.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return o;
        }
        /// <summary>
        /// Point lights are parented to root so a rebuild removes them too; their shadows are off,
        /// as with Prim.
        /// </summary>
        void Glow(Vector3 at, Color c, float range, float intensity)
        {
            Light l = new GameObject("Holiday Light").AddComponent<Light>();
            l.transform.SetParent(root, false);
            l.transform.position = at;
            l.type = LightType.Point; l.color = c; l.range = range; l.intensity = intensity;
            l.shadows = LightShadows.None;
        }

        // --- Poles and the sagging strands between them ----------------------

        void Pole(Vector3 at, float h, Color c)
        {
            // A Unity cylinder is two units tall at scale 1, so a y-scale of h/2 gives a pole h
            // tall; centring it at h/2 stands it on the ground, with the glowing finial at h.
            Prim(PrimitiveType.Cylinder, G(at) + Vector3.up * h * .5f, new Vector3(.12f, h * .5f, .12f), c);
            Prim(PrimitiveType.Sphere, G(at) + Vector3.up * h, Vector3.one * .22f, new Color(.85f, .68f, .3f), .4f);
        }

        /// <summary>
        /// Hangs count-1 items at the interior fractions i/count, skipping the ends where the poles
        /// stand. The droop sag·4t(1−t) peaks at exactly sag at mid-span. With count 5, the items
        /// fall at t = .2, .4, .6 and .8, and the first hangs sag × .64 below the straight line.
        /// The index i lets callers single out one item, for example to give it a light.
        /// </summary>
        void Strand(Vector3 a, Vector3 b, float sag, int count, System.Action<Vector3, int> hang)
        {
            for (int i = 1; i < count; i++)
            {
                float t = (float)i / count;
                hang(Vector3.Lerp(a, b, t) - Vector3.up * sag * 4f * t * (1 - t), i);
            }
            // the cord itself, in twelve straight pieces
            Vector3 prev = a;
            // Each piece is a thin cylinder centred between two curve points, with a y-scale of
            // half the gap (the primitive is two units tall), turned from up to the gap's
            // direction.
            for (int s = 1; s <= 12; s++)
            {
                float t = s / 12f;
                Vector3 p = Vector3.Lerp(a, b, t) - Vector3.up * sag * 4f * t * (1 - t);
                Vector3 d = p - prev;
                Prim(PrimitiveType.Cylinder, (prev + p) * .5f, new Vector3(.025f, d.magnitude * .5f, .025f), new Color(.15f, .12f, .1f))
                    .transform.rotation = Quaternion.FromToRotation(Vector3.up, d.normalized);
                prev = p;
            }
        }

        /// <summary>
        /// An iterator, so the poles are only placed when the caller starts enumerating it; the
        /// whole first loop runs before the first pair is yielded. It yields the tops of
        /// consecutive posts, wrapping the last back to the first, so posts posts give posts
        /// segments forming a closed loop.
        /// </summary>
        IEnumerable<(Vector3, Vector3)> Ring(Vector3 c, float r, int posts, float h, Color poleColour)
        {
            var pts = new Vector3[posts];
            for (int i = 0; i < posts; i++)
            {
                // The posts are evenly spaced with a 0.4-radian start offset; with 6 posts they
                // stand 60° apart.
                float a = i * Mathf.PI * 2 / posts + .4f;
                pts[i] = c + new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r);
                Pole(pts[i], h, poleColour);
            }
            // The strand ends are at ground plus h, the same height as Pole's finial.
            for (int i = 0; i < posts; i++)
                yield return (G(pts[i]) + Vector3.up * h, G(pts[(i + 1) % posts]) + Vector3.up * h);
        }

        // --- Ramadan: strings of lanterns between poles along the rim.

        void Lanterns(Vector3 c, float r)
        {
            Color gold = new Color(.85f, .65f, .28f);
            // Captured by the lambda and shared across all six strands, so the tint cycle runs
            // continuously round the ring instead of restarting on each strand.
            int k = 0;
            foreach (var (a, b) in Ring(c, r, 6, 4.2f, new Color(.35f, .25f, .18f)))
            {
                Strand(a, b, 0.7f, 5, (p, i) =>
                {
                    // Cycles 0, 1, 2, choosing orange, blue and red in turn.
                    int n = k++ % 3;
                    Color tint = n == 0 ? new Color(1f, .6f, .2f)
                        : n == 1 ? new Color(.3f, .75f, .9f) : new Color(.9f, .3f, .35f);
                    Prim(PrimitiveType.Sphere, p - Vector3.up * .32f, Vector3.one * .22f, tint, 2.2f);   // the bulb
                    Prim(PrimitiveType.Sphere, p - Vector3.up * .1f, new Vector3(.26f, .12f, .26f), gold, 0.3f);     // hardware
                    Prim(PrimitiveType.Cylinder, p - Vector3.up * .54f, new Vector3(.26f, .03f, .26f), gold, 0.3f);  // base
                    Prim(PrimitiveType.Sphere, p + Vector3.up * .02f, Vector3.one * .06f, gold, 0.5f);               // shackle
                    // Strands of count 5 give i = 1..4, so this lights the second lantern on each
                    // strand, six lights per town.
                    if (i == 2) Glow(p - Vector3.up * .3f, tint, 7f, 1.1f);
                });
            }
        }

        // --- Eid and Christmas: fairy lights ---------------------------------

        void Lights(Vector3 c, float r, Color[] colours)
        {
            // Shared across strands, like Lanterns' counter, so the colours keep cycling round the
            // whole ring.
            int k = 0;
            foreach (var (a, b) in Ring(c, r, 6, 4f, new Color(.3f, .3f, .32f)))
                Strand(a, b, 0.5f, 9, (p, i) =>
                {
                    Color col = colours[k++ % colours.Length];
                    Prim(PrimitiveType.Sphere, p - Vector3.up * .08f, Vector3.one * .16f, col, 3f);
                    // Count 9 gives eight bulbs per strand (48 per town), and only the fourth bulb
                    // on each strand carries a light.
                    if (i == 4) Glow(p, col, 6, .9f);
                });
        }

        // --- The crescent on its pole ----------------------------------------

        void Crescent(Vector3 at, float size)
        {
            Color gold = new Color(1f, .82f, .35f);
            Vector3 g = G(at);
            // With D = at.y − g.y, the centre D/2 − .6 above the ground and the half-height D/2 −
            // .6 put the base on the ground and the top 1.2 below the crescent's centre.
            Prim(PrimitiveType.Cylinder, new Vector3(at.x, g.y + (at.y - g.y) * .5f - .6f, at.z),
                new Vector3(.1f, (at.y - g.y) * .5f - .6f, .1f), new Color(.35f, .3f, .25f));
            var ringo = new GameObject("Crescent");
            ringo.transform.SetParent(root, false);
            ringo.transform.position = at;
            // A torus mesh stood upright by the 90° X rotation, and given a Spin with speed 18.
            ringo.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(size, size * .18f, 48, 10);
            ringo.AddComponent<MeshRenderer>().sharedMaterial = Mats.Solid(gold, 1.6f);
            ringo.transform.rotation = Quaternion.Euler(90, 0, 0);
            ringo.AddComponent<Spin>().speed = 18;
            // A small bright sphere beside the ring, offset by size × (.6, .2) from its centre.
            Prim(PrimitiveType.Sphere, at + new Vector3(size * .6f, size * .2f, 0), Vector3.one * size * .28f, gold, 2.4f);
            Glow(at, gold, 9, 1.2f);
        }

        // --- Eid: balloons -------------------------------------------------

        void Balloons(Vector3 c, float r)
        {
            Color[] cols = { new Color(1f, .82f, .3f), new Color(.2f, .8f, .5f), new Color(1, 1, 1), new Color(.9f, .25f, .3f) };
            // Eight balloons at 45° steps, 1.5 units inside the pole radius.
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI / 4;
                Vector3 p = G(c + new Vector3(Mathf.Cos(a) * (r - 1.5f), 0, Mathf.Sin(a) * (r - 1.5f)));
                // The string length cycles 2.6, 3.0 and 3.4 with i % 3, so neighbouring balloons
                // float at different heights.
                float len = 2.6f + (i % 3) * .4f;
                Prim(PrimitiveType.Cylinder, p + Vector3.up * len * .5f, new Vector3(.015f, len * .5f, .015f), new Color(.9f, .9f, .9f));
                // The balloon is centred .35 above the string's top and given a Bob.
                Prim(PrimitiveType.Sphere, p + Vector3.up * (len + .35f), new Vector3(.55f, .68f, .55f), cols[i % cols.Length], .25f)
                    .AddComponent<Bob>();
            }
        }

        // --- Christmas: a tree --------------------------------------------

        void Tree(Vector3 at)
        {
            Vector3 g = G(at);
            var wood = Mats.Solid(new Color(.08f, .38f, .18f));
            Prim(PrimitiveType.Cylinder, g + Vector3.up * .5f, new Vector3(.35f, .5f, .35f), new Color(.35f, .22f, .12f));
            // Four tiers: r (used here as a height) runs 1.0, 2.1, 3.2 and 4.3, while h runs 2.1,
            // 1.65, 1.2 and .75, so higher tiers get smaller.
            for (int tier = 0; tier < 4; tier++)
            {
                float r = 1.0f + tier * 1.1f, h = 2.1f - tier * .45f;
                var t = new GameObject("Tree tier");
                t.transform.SetParent(root, false);
                t.transform.position = g + Vector3.up * (r);
                t.AddComponent<MeshFilter>().sharedMesh = MountArt.Tube(1.8f, h, .05f, 0, 0, 6, 16);
                t.AddComponent<MeshRenderer>().sharedMaterial = wood;
                // Baubles round each tier.
                for (int i = 0; i < 7 - tier; i++)
                {
                    float a = i * Mathf.PI * 2 / (7 - tier) + tier;
                    // The colours cycle red, gold and blue by i % 3.
                    Color col = i % 3 == 0 ? new Color(1, .2f, .2f) : i % 3 == 1 ? new Color(1, .8f, .3f) : new Color(.3f, .6f, 1);
                    Prim(PrimitiveType.Sphere, g + new Vector3(Mathf.Cos(a) * h * .8f, r + .35f, Mathf.Sin(a) * h * .8f),
                        Vector3.one * .26f, col, 1.4f);
                }
            }
            // A spinning star at 5.6, above the top tier at 4.3, with its own light at the same
            // point.
            Prim(PrimitiveType.Sphere, g + Vector3.up * 5.6f, Vector3.one * .5f, new Color(1, .85f, .3f), 4f).AddComponent<Spin>().speed = 40;
            Glow(g + Vector3.up * 5.6f, new Color(1f, .85f, .4f), 10, 1.4f);
            // Presents under it.
            Color[] col2 = { new Color(.85f, .1f, .15f), new Color(.1f, .55f, .25f), new Color(.2f, .4f, .9f), new Color(.95f, .8f, .3f) };
            // Six presents on a 2.6-unit circle at 1.05-radian steps, close to one full turn; each
            // size comes from the seeded Random stream.
            for (int i = 0; i < 6; i++)
            {
                float a = i * 1.05f;
                Vector3 p = g + new Vector3(Mathf.Cos(a) * 2.6f, 0, Mathf.Sin(a) * 2.6f);
                float s = Random.Range(.45f, .75f);
                Prim(PrimitiveType.Cube, p + Vector3.up * s * .5f, Vector3.one * s, col2[i % col2.Length])
                    .transform.rotation = Quaternion.Euler(0, a * 40, 0);
                // A ribbon band 2% larger than the box on two axes and thin on the third, sharing
                // the box's centre and yaw so it wraps round it.
                Prim(PrimitiveType.Cube, p + Vector3.up * s * .5f, new Vector3(s * 1.02f, s * 1.02f, s * .15f), new Color(1, .9f, .5f), .6f)
                    .transform.rotation = Quaternion.Euler(0, a * 40, 0);
            }
        }

        // --- Halloween: pumpkins and bats ---------------------------------

        void Pumpkins(Vector3 c, float r)
        {
            // Nine pumpkins at 40° steps on the spot's radius, each facing the centre. Those with
            // i = 0, 3 and 6 are lit, three per town.
            for (int i = 0; i < 9; i++)
            {
                float a = i * Mathf.PI * 2 / 9 + .2f;
                Vector3 p = G(c + new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r));
                Pumpkin(root, p, Random.Range(.6f, 1.1f), Quaternion.LookRotation(c - p), i % 3 == 0);
                // A candle beside every other one.
                if (i % 2 == 0)
                {
                    // The candle sits .9 from the pumpkin, toward the centre but swung 50° about
                    // Y; i = 0, 2, 4, 6 and 8 give five candles per town.
                    Vector3 cp = p + Quaternion.Euler(0, 50, 0) * (c - p).normalized * .9f;
                    Prim(PrimitiveType.Cylinder, cp + Vector3.up * .18f, new Vector3(.09f, .18f, .09f), new Color(.95f, .92f, .85f));
                    Prim(PrimitiveType.Sphere, cp + Vector3.up * .42f, new Vector3(.06f, .1f, .06f), new Color(1, .7f, .25f), 4f);
                }
            }
        }

        /// <summary>A five-section carved pumpkin with a stem and no colliders,
        /// optionally lit from inside.</summary>
        public static GameObject Pumpkin(Transform parent, Vector3 at, float s, Quaternion facing, bool light)
        {
            // Static, so Dress can use it without an instance. Every part is sized by s, and the
            // face is built toward local +z, the direction the facing rotation points.
            var o = new GameObject("Pumpkin");
            o.transform.SetParent(parent, false);
            o.transform.SetPositionAndRotation(at, facing);
            Color flesh = new Color(1f, .45f, .08f), glow = new Color(1f, .75f, .2f);
            for (int i = 0; i < 5; i++)
            {
                float a = i * Mathf.PI * 2 / 5;
                // Five lobes spaced 72° apart; odd lobes (i = 1, 3) are shaded to 88% for a ribbed
                // look.
                Mats.Prim(PrimitiveType.Sphere, o.transform, new Vector3(Mathf.Cos(a) * .12f * s, .32f * s, Mathf.Sin(a) * .12f * s),
                    new Vector3(.42f, .62f, .42f) * s, flesh * (i % 2 == 0 ? 1f : .88f)).GetComponent<Renderer>()
                    .shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            Mats.Prim(PrimitiveType.Cylinder, o.transform, new Vector3(0, .66f * s, 0), new Vector3(.07f, .09f, .07f) * s, new Color(.25f, .35f, .12f));
            // Two eyes at x = ±.11·s, each a small cube rolled 45° into a diamond.
            foreach (float x in new[] { -.11f, .11f })
                Mats.Prim(PrimitiveType.Cube, o.transform, new Vector3(x * s, .4f * s, .27f * s), new Vector3(.08f, .08f, .04f) * s, glow, 4f)
                    .transform.localRotation = Quaternion.Euler(0, 0, 45);
            Mats.Prim(PrimitiveType.Cube, o.transform, new Vector3(0, .22f * s, .27f * s), new Vector3(.24f, .05f, .04f) * s, glow, 4f);
            // This runs after every part exists, so it removes each primitive's collider; the call
            // includes o itself.
            foreach (var col in o.GetComponentsInChildren<Collider>()) Destroy(col);
            if (light)
            {
                Light l = new GameObject("Pumpkin Light").AddComponent<Light>();
                l.transform.SetParent(o.transform, false);
                // The inner light sits in front of the face, at .6·s along local +z.
                l.transform.localPosition = new Vector3(0, .4f * s, .6f * s);
                l.type = LightType.Point; l.color = new Color(1f, .55f, .15f); l.range = 5; l.intensity = 1.2f;
                l.shadows = LightShadows.None;
            }
            return o;
        }

        /// <summary>
        /// Five bats per town. Odd-numbered bats get a negative speed and so orbit the other way;
        /// each bat's phase is its index.
        /// </summary>
        void Bats(Vector3 c)
        {
            for (int i = 0; i < 5; i++)
            {
                var o = new GameObject("Bat").transform;
                o.SetParent(root, false);
                // The body and wings are built at local offsets around o; o's own position is left
                // to BatOrbit.
                Mats.Prim(PrimitiveType.Sphere, o, Vector3.zero, new Vector3(.18f, .14f, .24f), new Color(.06f, .05f, .07f));
                foreach (float sd in new[] { -1f, 1f })
                    Mats.Prim(PrimitiveType.Cube, o, new Vector3(sd * .3f, 0, 0), new Vector3(.5f, .02f, .22f), new Color(.08f, .06f, .1f)).name = sd < 0 ? "WingL" : "WingR";
                foreach (var col in o.GetComponentsInChildren<Collider>()) Destroy(col);
                var bo = o.gameObject.AddComponent<BatOrbit>();
                bo.centre = G(c) + Vector3.up * Random.Range(5f, 8f);
                bo.radius = Random.Range(5f, 11f);
                bo.speed = Random.Range(.5f, .9f) * (i % 2 == 0 ? 1 : -1);
                bo.phase = i;
                bats.Add(o);
            }
        }

        // --- National Day: bunting and the flag ---------------------------

        void Bunting(Vector3 c, float r)
        {
            // The four colours are indexed with k % 4, matching the array length.
            Color[] uae = { new Color(.85f, .1f, .15f), new Color(.05f, .55f, .25f), Color.white, new Color(.05f, .05f, .05f) };
            int k = 0;
            // Count 10 gives nine pennants per strand. Looking along cross(b − a, up) turns each
            // pennant flat-on across the strand, and the 45° roll stands it on a point.
            foreach (var (a, b) in Ring(c, r, 6, 4f, new Color(.9f, .9f, .9f)))
                Strand(a, b, 0.5f, 10, (p, i) =>
                    Prim(PrimitiveType.Cube, p - Vector3.up * .22f, new Vector3(.32f, .36f, .02f), uae[k++ % 4], .15f)
                        .transform.rotation = Quaternion.LookRotation(Vector3.Cross(b - a, Vector3.up)) * Quaternion.Euler(0, 0, 45));
        }

        /// <summary>The UAE flag on a pole, made of boxes and given a
        /// <see cref="Wave"/> to flutter.</summary>
        void Flag(Vector3 at)
        {
            Vector3 g = G(at);
            // A cylinder with y-scale 3 is six units tall, centred at 3, so the pole reaches from
            // the ground to 6.
            Prim(PrimitiveType.Cylinder, g + Vector3.up * 3f, new Vector3(.1f, 3f, .1f), new Color(.85f, .85f, .85f));
            var pnl = new GameObject("UAE Flag").transform;
            pnl.SetParent(root, false);
            pnl.position = g + new Vector3(0, 5.2f, 0);
            // a red band at the hoist, then three horizontal bands
            Mats.Prim(PrimitiveType.Cube, pnl, new Vector3(.3f, 0, 0), new Vector3(.5f, 1.2f, .03f), new Color(.85f, .1f, .15f));
            Mats.Prim(PrimitiveType.Cube, pnl, new Vector3(1.3f, .4f, 0), new Vector3(1.5f, .4f, .03f), new Color(.05f, .55f, .25f));
            Mats.Prim(PrimitiveType.Cube, pnl, new Vector3(1.3f, 0, 0), new Vector3(1.5f, .4f, .03f), Color.white);
            Mats.Prim(PrimitiveType.Cube, pnl, new Vector3(1.3f, -.4f, 0), new Vector3(1.5f, .4f, .03f), new Color(.05f, .05f, .05f));
            // The Wave goes on the panel parent, so all four bands move as one.
            pnl.gameObject.AddComponent<Wave>();
        }
        void Cannon(Vector3 at)
        {
            // A barrel tilted 70° on X and turned 30° in yaw, set between two wheels.
            Vector3 g = G(at);
            Color blk = new Color(.18f, .18f, .2f);
            Prim(PrimitiveType.Cylinder, g + new Vector3(0, .9f, 0), new Vector3(.45f, 1.1f, .45f), blk)
                .transform.rotation = Quaternion.Euler(70, 30, 0);
            // Flat cylinders of scale (1, .06, 1) rolled 90° about Z stand on edge as wheels at x
            // = ±.55.
            foreach (float x in new[] { -.55f, .55f })
                Prim(PrimitiveType.Cylinder, g + new Vector3(x, .5f, 0), new Vector3(1f, .06f, 1f), new Color(.4f, .26f, .14f))
                    .transform.rotation = Quaternion.Euler(0, 0, 90);
        }

        /// <summary>
        /// Placed at fixed world coordinates beside the origin spot, not relative to any town.
        /// </summary>
        void IftarTable(Vector3 at)
        {
            Vector3 g = G(at);
            Prim(PrimitiveType.Cube, g + new Vector3(0, .45f, 0), new Vector3(4, .08f, 1.2f), new Color(.55f, .36f, .2f));
            Prim(PrimitiveType.Cube, g + new Vector3(0, .5f, 0), new Vector3(3.8f, .02f, 1f), new Color(.9f, .85f, .75f));
            for (int i = 0; i < 6; i++)
            {
                // Six place settings .64 apart, from x = −1.6 to 1.6: a plate in front at z = .25
                // with three small dark pieces on it, and a cup behind at z = −.25.
                float x = -1.6f + i * .64f;
                Prim(PrimitiveType.Cylinder, g + new Vector3(x, .53f, .25f), new Vector3(.3f, .015f, .3f), new Color(.95f, .95f, .92f));
                for (int j = 0; j < 3; j++) Prim(PrimitiveType.Sphere, g + new Vector3(x - .06f + j * .06f, .57f, .25f), new Vector3(.05f, .04f, .08f), new Color(.4f, .18f, .08f));
                Prim(PrimitiveType.Cylinder, g + new Vector3(x, .6f, -.25f), new Vector3(.08f, .09f, .08f), new Color(.95f, .95f, 1));
            }
            // Two benches, one at each end of the table, at x = ±2.3.
            foreach (float x in new[] { -2.3f, 2.3f }) Prim(PrimitiveType.Cube, g + new Vector3(x, .25f, 0), new Vector3(.6f, .5f, 1.4f), new Color(.6f, .15f, .12f));
        }

        // --- The moon itself – a crescent drawn into a texture ---------------

        void SkyMoon()
        {
            var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            var px = new Color[128 * 128];
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    // u and w are pixel-centre coordinates in [−.5, .5].
                    float u = (x + .5f) / 128 - .5f, w = (y + .5f) / 128 - .5f;
                    float d = Mathf.Sqrt(u * u + w * w);
                    float bite = Mathf.Sqrt((u - .13f) * (u - .13f) + (w - .05f) * (w - .05f));
                    // disc minus offset disc, with a soft edge
                    float a = Mathf.Clamp01((.42f - d) * 60) * Mathf.Clamp01((bite - .36f) * 60);
                    // Row-major indexing, y × 128 + x, matching the order SetPixels reads.
                    px[y * 128 + x] = new Color(1f, .95f, .8f, a);
                }
            tex.SetPixels(px); tex.Apply();
            var m = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // The collider that CreatePrimitive adds is destroyed, as with the other decorations.
            Destroy(m.GetComponent<Collider>());
            m.name = "Crescent Moon";
            m.transform.SetParent(root, false);
            var mat = new Material(FxParticles.TrailMaterial) { mainTexture = tex, color = new Color(1, .95f, .8f) };
            m.GetComponent<Renderer>().sharedMaterial = mat;
            // Only created here; LateUpdate sets its position, rotation and scale every frame.
            moon = m.transform;
        }

        void Snow()
        {
            var o = new GameObject("Snowfall");
            o.transform.SetParent(root, false);
            // Emits in world space, so flakes stay where they fell while the emitter follows the
            // hero.
            snow = o.AddComponent<ParticleSystem>();
            var m = snow.main;
            // Flakes fall under velocity over lifetime plus light gravity. Over 9 s, a fall speed
            // of .9–1.4 covers 8.1–12.6 units, and default gravity × .025 adds about 9.9 more.
            // That is more than the 16-unit emitter height, so flakes reach the hero's level
            // before dying. At 140 per second × 9 s, about 1260 are alive, under the 1500 cap.
            m.startLifetime = 9f; m.startSpeed = 0f;
            m.startSize = new ParticleSystem.MinMaxCurve(.06f, .16f);
            m.startColor = new Color(1, 1, 1, .9f);
            m.maxParticles = 1500; m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.gravityModifier = .025f;
            var e = snow.emission; e.rateOverTime = 140f;
            // A flat 46 × 46 box emitter.
            var sh = snow.shape; sh.shapeType = ParticleSystemShapeType.Box; sh.scale = new Vector3(46, 1, 46);
            var vel = snow.velocityOverLifetime; vel.enabled = true;
            vel.x = new ParticleSystem.MinMaxCurve(-.4f, .4f); vel.z = new ParticleSystem.MinMaxCurve(-.4f, .4f);
            vel.y = new ParticleSystem.MinMaxCurve(-1.4f, -.9f);
            o.GetComponent<ParticleSystemRenderer>().sharedMaterial =
                new Material(FxParticles.TrailMaterial) { mainTexture = ProcTex.SoftDot };
        }

        // --- Fireworks – a burst of puffs over a chosen spot ----------------

        public static void Fireworks(Vector3 near, int count)
        {
            // Returns without effect if Rebuild has never run.
            if (inst == null) return;
            // The coroutine runs on the singleton, so callers need no MonoBehaviour of their own.
            inst.StartCoroutine(inst.FireworkShow(near, count));
        }

        System.Collections.IEnumerator FireworkShow(Vector3 near, int count)
        {
            // The enum's zero value falls back to the EidAlFitr colour pair; any other built
            // holiday uses its own pair.
            var (gold, green) = Holidays.Colours(built == 0 ? Holiday.EidAlFitr : built);
            for (int i = 0; i < count; i++)
            {
                // The burst offset is ±14 on x, 16–24 up, and −6 to 14 on z, skewed toward +z.
                Vector3 at = near + new Vector3(Random.Range(-14f, 14f), Random.Range(16f, 24f), Random.Range(-6f, 14f));
                // The holiday's two colours, then white.
                Color c = i % 3 == 0 ? gold : (i % 3 == 1 ? green : Color.white);
                FxParticles.Firework(at, c);
                RealmAudio.Play(Sfx.Explosion, at, 0.25f, 0.05f);
                // The wait also follows the last burst, so a show of three lasts about 1–2.4 s in
                // all.
                yield return new WaitForSeconds(Random.Range(0.35f, 0.8f));
            }
        }

        // --- Atmosphere follows the hero around ------------------------------

        void LateUpdate()
        {
            // This is the only automatic rebuild trigger, checked every frame against the static
            // built value.
            if (Holidays.Current != built) Rebuild();   // the season changed under us
            if (built == Holiday.None) return;
            var cam = Camera.main; var hero = Hero.Instance;
            // The emitter stays 16 units above the hero; emitted flakes don't move with it because
            // of world simulation space.
            if (snow != null && hero != null) snow.transform.position = hero.transform.position + Vector3.up * 16f;
            if (moon != null && cam != null)
            {
                // A fixed sky direction, pitched 28° up and turned 60° in yaw. The moon stays 380
                // units from the camera along it, so it never gets nearer as the camera moves.
                Vector3 lookAt = Quaternion.Euler(-28f, 60f, 0f) * Vector3.forward;
                moon.position = cam.transform.position + lookAt * 380f;
                // The rotation points the quad's forward along the line from the camera, keeping
                // it face-on to the view.
                moon.rotation = Quaternion.LookRotation(moon.position - cam.transform.position);
                moon.localScale = Vector3.one * 46;
            }
            // Holidays not listed, such as National Day, target the current fog colour, so the
            // blend below leaves the fog unchanged.
            Color fog = built == Holiday.Halloween ? new Color(.32f, .18f, .42f)
                : built == Holiday.Christmas ? new Color(.75f, .85f, 1f)
                : (built == Holiday.Ramadan || built == Holiday.EidAlFitr || built == Holiday.EidAlAdha) ? new Color(1f, .8f, .5f)
                : RenderSettings.fogColor;
            // A fixed fraction per frame, so the speed of the approach depends on frame rate. At
            // .15, the remaining difference shrinks to .85ⁿ of itself, about 20% after 10 frames.
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, fog, built == Holiday.Halloween ? .35f : .15f);
            // The clear colour is kept equal to the fog so distant geometry fades into the sky.
            if (cam != null) cam.backgroundColor = RenderSettings.fogColor;

            if (built is Holiday.EidAlFitr or Holiday.EidAlAdha or Holiday.NationalDay)
            {
                if (hero != null && Time.time > nextFirework)
                {
                    // The timer resets whether or not a town is close, so nearness is only checked
                    // every 7–12 s.
                    nextFirework = Time.time + Random.Range(7f, 12f);
                    // Only the first town in list order that lies within 45 units of the hero gets
                    // a three-burst show.
                    foreach (var t in towns)
                        if ((t - hero.transform.position).magnitude < 45f) { Fireworks(t, 3); break; }
                }
            }
        }

        /// <summary>Pumpkin heads at Halloween and festive hats at Christmas on
        /// roughly a third of non-boss enemies; does nothing on other days.</summary>
        public static void Dress(Enemy e, Transform body)
        {
            Holiday h = Holidays.Current;
            // Random.value > .35 rejects about 65% of calls, so roughly 35% of eligible enemies
            // are dressed.
            if (e == null || e.isBoss || (h != Holiday.Halloween && h != Holiday.Christmas) || Random.value > .35f) return;
            // Skip anything too short to wear one.
            float top = 0;
            // Finds the highest renderer top relative to the enemy's origin, giving its height in
            // world units.
            foreach (var r in body.GetComponentsInChildren<Renderer>())
                top = Mathf.Max(top, r.bounds.max.y - e.transform.position.y);
            if (top < .4f) return;
            if (h == Holiday.Halloween)
                Pumpkin(body, e.transform.position + Vector3.up * (top - .15f),
                    Mathf.Clamp(top * .45f, .4f, 1.2f), e.transform.rotation, false).transform.SetParent(body, true);
            else
            {
                var hat = new GameObject("Festive Hat").transform;
                hat.SetParent(body, false);
                hat.position = e.transform.position + Vector3.up * (top - .05f);
                // The hat size is clamped to .25–.8; for example, top = 2 gives .5. The hat sits
                // .05 below the measured top.
                float s = Mathf.Clamp(top * .25f, .25f, .8f);
                var cone = new GameObject("Hat").AddComponent<MeshFilter>();
                cone.transform.SetParent(hat, false);
                cone.sharedMesh = MountArt.Tube(1.4f * s, .55f * s, .02f, .4f * s, 0, 8, 12);
                cone.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(.85f, .1f, .12f));
                // The brim and pompom are primitives whose colliders are destroyed next. The cone
                // is a bare mesh object that never gets one.
                var brim = Mats.Prim(PrimitiveType.Cylinder, hat, Vector3.zero, new Vector3(1.2f * s, .08f * s, 1.2f * s), Color.white);
                var bob = Mats.Prim(PrimitiveType.Sphere, hat, new Vector3(0, 1.38f * s, -.4f * s), Vector3.one * .25f * s, Color.white);
                Destroy(brim.GetComponent<Collider>()); Destroy(bob.GetComponent<Collider>());
            }
        }
    }
}
