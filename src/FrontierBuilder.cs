using UnityEngine;
using Realm;
using static Realm.RealmArt;

namespace Realm
{
    /// <summary>
    /// The frontier quarters, walkable from spawn. Each gets its own ground, a road in from
    /// the south, a camp with the quarter's master and waystone, a ring of rock at its edge,
    /// its own dressing, and a plank sign in front of every zone.
    /// </summary>
    public static class FrontierBuilder
    {
        static readonly Color Wood = new Color(0.42f, 0.29f, 0.18f), Gold = new Color(0.83f, 0.65f, 0.29f),
            Snow = new Color(0.80f, 0.86f, 0.96f);

        /// <summary>
        /// These fields hold the quarter being built. Build sets them on each pass, and every
        /// helper below reads them, so the helpers only work inside that loop.
        /// </summary>
        static Transform root;
        static Frontier.Region R;
        static Vector3 C => R.center;
        static Material groundMat;

        /// <summary>
        /// Positions given to P, Box, Ball and Mound are offsets from the quarter's centre. Calls
        /// that take a world position add C themselves.
        /// </summary>
        static GameObject P(string key, Vector3 local, float yaw, float size = 1f)
            => RealmArt.Prop(key, root, C + local, yaw, size);

        static GameObject Box(Vector3 local, Vector3 size, Color c, bool solid = false, float emission = 0f)
            => Mats.Prim(PrimitiveType.Cube, root, C + local, size, c, emission, solid);

        static GameObject Ball(Vector3 local, Vector3 size, Color c, float emission = 0f)
            => Mats.Prim(PrimitiveType.Sphere, root, C + local, size, c, emission);

        static GameObject Mound(Vector3 local, Vector3 size)
            => R.snow ? Ball(local, size, Snow, 0.07f) : Mats.Surface(PrimitiveType.Sphere, root, C + local, size, groundMat);

        static Vector3 Off(Vector3 p)
        {
            // This pushes a point out of the strip |x| < 10, where the road runs north, keeping
            // its distance from the axis. For example, x=3 becomes 13, x=-4 becomes -14, and x=0
            // becomes 10.
            if (Mathf.Abs(p.x) < 10f) p.x = (p.x < 0 ? -1 : 1) * (10f + Mathf.Abs(p.x));
            return p;
        }

        public static void Build(Transform parent)
        {
            for (int i = 0; i < Frontier.All.Length; i++)
            {
                R = Frontier.All[i];
                root = new GameObject(R.name).transform;
                root.SetParent(parent, false);
                // Each quarter gets a fixed seed from its index, so layouts repeat from build to
                // build. Reordering Frontier.All, or adding or removing any Random call, shifts
                // every placement that comes after it.
                Random.InitState(4100 + i);
                // Ground must run first because it sets groundMat, which Mound uses in Edge and in
                // the dressing.
                Ground(); Camp(); Edge();
                // Any id not listed here gets the empty quarter's dressing.
                switch (R.id) { case "wadi": Wadi(); break; case "hajar": Hajar(); break; case "jais": Jais(); break; default: EmptyQuarter(); break; }
                // The sign stands on the south side of the zone, 2 units outside its radius,
                // facing the camp road.
                foreach (var z in R.zones) Signpost(z.local + new Vector3(0f, 0f, -z.radius - 2f), z.name);
            }
        }

        // ---- ground & the road in -----------------------------------------------

        static void Ground()
        {
            // A coarse tiling for the floor, and a finer one for the mounds set on it.
            var m = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(40, 40), R.ground, R.snow ? .35f : .08f, R.snow ? .5f : .9f);
            // The settings match the floor material except for a 4×4 tiling instead of 40×40.
            groundMat = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(4, 4), R.ground, R.snow ? .35f : .08f, R.snow ? .5f : .9f);
            if (R.snow) Box(new Vector3(0, -0.05f, 0), new Vector3(280, .1f, 280), Snow, false, .07f);
            else Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, -.05f, 0), new Vector3(280, .1f, 280), m);

            // The road arrives from the south and bends toward the camp. It is stone,
            // darker than the ground, so the eye picks it up.
            var rock = Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(1, 1), R.snow ? new Color(.75f, .78f, .85f) : R.ground * 0.8f, .1f, 1f);
            // Snowy quarters use a plain pale-blue rut instead of sand.
            var rut = R.snow ? Mats.Solid(new Color(.70f, .76f, .86f)) : Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(1, 1), R.ground * 0.9f, .08f, .9f);
            var approach = C + new Vector3(0f, 0f, -18f);
            RoadKit.Road(root, new[] { C + new Vector3(0, 0, -58), C + new Vector3(0, 0, -44), C + new Vector3(1.5f, 0, -30), approach },
                4.6f, rock, rut, 2f);

            // Winding tracks to each zone, so a master reads as somewhere reached by
            // something, not a row of statues in an empty field.
            foreach (var z in R.zones)
            {
                // The track stops short of the zone centre by 35% of the radius, measured back
                // toward the approach. With radius 20 it ends 7 units short.
                var to = C + z.local - (z.local - (approach - C)).normalized * z.radius * 0.35f;
                // The midpoint is pushed 5 units to the right of the heading. Heading north (+z),
                // the cross product gives +x. This is what makes each track bend.
                var mid = Vector3.Lerp(approach, to, .5f) + Vector3.Cross(Vector3.up, (to - approach).normalized) * 5f;
                RoadKit.Road(root, new[] { approach, mid, to }, 3.6f, rock, rut, 1.8f, false, true);
            }
        }

        static void Camp()
        {
            // The camp centre sits 60 units south of the quarter centre. Everything in Camp is
            // placed relative to it.
            var r = new Vector3(0, 0, -60);
            Waystone.Build(root, R.id, R.name, R.sub, R.StonePos, 90f);

            // The quarter's master is here, not out in the zone.
            TownNpc.Spawn(root, R.masterArt, R.MasterPos, 200, MasterName(R.master), R.masterTitle, NpcRole.SlayerMaster, null, R.master);

            // Snowy quarters get a blue-grey awning instead of red.
            var red = R.snow ? new Color(.35f, .42f, .55f) : new Color(.62f, .20f, .16f);
            var tent = r + new Vector3(10f, 0, 6f);
            foreach (var xz in new[] { new Vector2(-3f, -2.5f), new Vector2(3f, -2.5f), new Vector2(-3f, 2.5f), new Vector2(3f, 2.5f) })
                Box(tent + new Vector3(xz.x, 1.4f, xz.y), new Vector3(.18f, 2.8f, .18f), Wood);
            Box(tent + new Vector3(0, 2.9f, 0), new Vector3(6.8f, .14f, 5.8f), red);
            // Four gold stripes sit at x = -2.55, -0.85, 0.85 and 2.55, spread evenly across the
            // 6.8-wide roof.
            for (int i = 0; i < 4; i++) Box(tent + new Vector3(-2.55f + i * 1.7f, 2.98f, 0), new Vector3(.5f, .05f, 5.8f), Gold, false, .2f);
            P("CBanner", tent + new Vector3(-4.2f, 0f, -3f), 180f, 0.9f);

            // CookingFire takes a world position, so C is added here by hand.
            CookingFire.Create(root, C + r + new Vector3(-2f, 0, 8), true);
            P("Bench", r + new Vector3(-5f, 0, 8), 90, 1f);
            P("Bench", r + new Vector3(1.5f, 0, 11), 0, 1f);
            P("Lantern", r + new Vector3(4f, 0, -4), 0, 1f);
            P("Lantern", r + new Vector3(-14f, 0, -4), 0, 1f);
            // The light is parented first and then given a world position, so the parent's
            // placement does not offset it.
            var l = new GameObject("Camp Light").AddComponent<Light>(); l.transform.SetParent(root, false);
            l.transform.position = C + r + new Vector3(0, 4.5f, 4); l.type = LightType.Point; l.color = new Color(1f, .72f, .42f); l.range = 20; l.intensity = 1.3f;

            // A ring of rocks around the camp, left open to the north where the zones lie.
            for (int i = 0; i < 26; i++)
            {
                // The angle runs counterclockwise from +x, so sin(a)=1 is due north (+z).
                float a = i / 26f * Mathf.PI * 2f;
                // Points with sin(a) > 0.85 are skipped, which leaves a gap of about ±32° around
                // north. With 26 steps, i = 5 through 8 are dropped, leaving 22 rocks.
                if (Mathf.Abs(Mathf.Sin(a) - 1f) < .15f) continue;
                P("Rock", r + new Vector3(Mathf.Cos(a) * 15f, 0, Mathf.Sin(a) * 15f), Random.Range(0f, 360f), .7f);
            }
        }

        /// <summary>A hard edge all round: rock on every side of the quarter.</summary>
        static void Edge()
        {
            string rock = R.id == "empty" ? "Rock" : "Boulder";
            for (int i = 0; i < 64; i++)
            {
                // The 64 points are split into four sides of 16. t runs from 0 to 0.9375 along
                // each side.
                float s = i / 64f * 4f; int side = (int)s; float t = s - side;
                // a goes from -90 to 78.75 along a side, so points never reach the full corner at
                // 90.
                float a = -90f + t * 90f * 2f;
                float d = 92f + Random.Range(0f, 6f);
                // Side 0 is north (z=+d), 1 is east, 2 is south and 3 is west. Together they form
                // a square 92 to 98 units out.
                Vector3 p = side switch { 0 => new(a, 0, d), 1 => new(d, 0, -a), 2 => new(-a, 0, -d), _ => new(-d, 0, a) };
                // Cliffs go on every third point, but only in quarters that are neither snowy nor
                // "empty" and only when the art exists. Otherwise this yields null and the next
                // line falls back to rock.
                var home = (R.snow || R.id == "empty" || i % 3 != 0 || !RealmArt.HasProp("Cliff")) ? null : P("Cliff", p, Random.Range(0f, 360f), Random.Range(.7f, 1.1f));
                if (home == null) home = P(rock, p, Random.Range(0f, 360f), R.id == "empty" ? Random.Range(3.0f, 5f) : Random.Range(3.2f, 5.2f));
                // The snow cap sits at height 3.2, on top of the rock.
                if (R.snow && home != null) Mound(p + new Vector3(0, 3.2f, 0), new Vector3(4, 1.4f, 4));
            }
        }

        /// <summary>A plank sign in front of a zone.</summary>
        static void Signpost(Vector3 local, string text)
        {
            Box(local + new Vector3(0, 1.1f, 0), new Vector3(.2f, 2.2f, .2f), Wood);
            Box(local + new Vector3(0, 2, 0), new Vector3(2.4f, .6f, .12f), Wood * 1.25f);
            // Offset -0.07 puts the glowing strip just past the south face of the 0.12-deep board,
            // on the side facing the road.
            Box(local + new Vector3(0, 2, -.07f), new Vector3(2.2f, .06f, .02f), R.accent, false, .8f);
        }

        // ---- wadi ----------------------------------------------------------------

        static void Wadi()
        {
            var dust = Mats.Surface(ProcTex.MudAlbedo, ProcTex.MudNormal, new Vector2(1, 1), new Color(.80f, .72f, .62f), .15f, 1.2f);
            var sand = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(1, 1), R.ground * 0.86f, .08f, .9f);

            // The wadi riverbed itself: a long, slightly winding groove lined with trees,
            // some of them dead.
            var path = new System.Collections.Generic.List<Vector3>();
            for (int k = -2; k <= 11; k++)
            {
                // k runs from -2 to 11, so z steps by 15 from -70 to 125. It is clamped to ±96,
                // which puts k=10 and k=11 both at z=96.
                float z = Mathf.Clamp(-40f + k * 15f, -96f, 96f);
                // x swings between -36 and 0, so the riverbed stays on the west half.
                float x2 = Mathf.Sin(k * 0.8f) * 18f - 18f;
                path.Add(C + new Vector3(x2, 0f, z));
                // Trees go on only at k = 0, 2, 4, 6 and 8.
                if (k >= 0 && k < 9 && k % 2 == 0)
                {
                    P("Tree", new Vector3(x2 - 8f, 0f, z), Random.Range(0f, 360f), 0.7f);
                    P("DeadTree", new Vector3(x2 + 9f, 0f, z + 4f), Random.Range(0f, 360f), 0.9f);
                }
            }
            RoadKit.Road(root, path, 9.0f, dust, sand, 3f, false, false, 0.02f, 0.08f);

            // A raised round rug ringed with cushions, a flag on top.
            var rugC = C + new Vector3(-20f, 3f, -70f);
            // A Unity cylinder is twice its y scale in height. With y=3 the rug spans heights 0 to
            // 6, and the cushions at 6.3 rest on top.
            Mats.Prim(PrimitiveType.Cylinder, root, rugC, new Vector3(6f, 3f, 6f), new Color(.80f, .60f, .42f), 0, true);
            for (int i = 0; i < 10; i++)
            {
                // Ten cushions are placed at 36° steps around a radius of 3.
                float a = i * Mathf.PI / 5f;
                Box(new Vector3(-20 + Mathf.Sin(a) * 3f, 6.3f, -70 + Mathf.Cos(a) * 3f), Vector3.one * .6f, new Color(.80f, .60f, .42f) * .92f);
            }
            P("CFlagWide", new Vector3(-20f, 6.6f, -70f), 0f, 0.5f);

            // A campfire among tilted planks and two carts, away from the rug.
            var coldC = new Vector3(40, 0, 4);
            for (int i = 0; i < 4; i++)
                Box(coldC + new Vector3(Mathf.Cos(i * 1.6f) * 9f, 0, Mathf.Sin(i * 1.6f) * 9f) + new Vector3(0, 1.2f, 0),
                    new Vector3(3.6f, .12f, 2.6f), new Color(.35f, .28f, .22f)).transform.localRotation = Quaternion.Euler(0, i * 50f, 18f);
            P("Cart", coldC + new Vector3(-4f, 0, 6f), 30f, 1f);
            P("Cart", coldC + new Vector3(6f, 0, -6f), 200f, 1f);
            // This takes a world position, like the camp fire.
            CookingFire.Create(root, C + coldC, true);

            for (int i = 0; i < 14; i++) P("Rock", Off(new Vector3(Random.Range(-70f, 70f), 0, Random.Range(-30f, 80f))), Random.Range(0f, 360f), Random.Range(.8f, 1.8f));
            for (int i = 0; i < 6; i++) P("Bones", new Vector3(-44f + Random.Range(-14f, 14f), 0, -14f + Random.Range(-12f, 12f)), Random.Range(0f, 360f), 1f);
        }

        // ---- jebel hajar ----------------------------------------------------------

        /// <summary>The hills: boulders kept clear of the zones, a pond, a mine bed, ore and birches.</summary>
        static void Hajar()
        {
            for (int i = 0; i < 30; i++)
            {
                var p = Off(new Vector3(Random.Range(-75f, 75f), 0, Random.Range(-30f, 80f)));
                bool clear = false;
                // A boulder is dropped when it falls within 70% of any zone's radius.
                foreach (var z in R.zones) if ((p - z.local).magnitude < z.radius * 0.7f) clear = true;
                if (!clear) P("Boulder", p, Random.Range(0f, 360f), Random.Range(1.2f, 2.8f));
            }

            // Ore rocks: iron that also gives copper, and gold.
            var stone = new Color(.55f, .52f, .50f);
            var iron = new Color(.62f, .56f, .52f);
            var gold = new Color(1f, .8f, .3f);

            // A pond.
            var dark = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(6, 6), new Color(.7f, .9f, 1f), .9f, .6f);
            // The flattened cylinder is the water surface, and WaterRipple is attached to it.
            Mats.Surface(PrimitiveType.Cylinder, root, C + new Vector3(54, .03f, 60), new Vector3(30, .02f, 24), dark).AddComponent<WaterRipple>();

            // A mine bed: a dark strip, a raised stone bed, and two rails along it.
            Box(new Vector3(36, .02f, 10), new Vector3(30, .04f, 6), new Color(.25f, .22f, .20f), false, 0f);
            Box(new Vector3(36, .7f, 10), new Vector3(5, .3f, 12), stone, true);
            // The rails sit 2.3 to either side of the bed's centre at x=36, inside its 5-unit
            // width.
            foreach (float x2 in new[] { 33.7f, 38.3f }) Box(new Vector3(x2, 1.2f, 10), new Vector3(.4f, .8f, 12), stone * .9f);

            foreach (var o in new[] { new Vector3(-62, 0, -30), new Vector3(-56, 0, -36), new Vector3(-66, 0, -22) })
                GatherNodes.OreRock(root, C + o, "Iron rock", iron, "iron", "copper");
            foreach (var o in new[] { new Vector3(-24, 0, 70), new Vector3(-18, 0, 76) })
                GatherNodes.OreRock(root, C + o, "Gold rock", gold, "goldore");

            for (int i = 0; i < 8; i++) P("Birch", new Vector3(Random.Range(-70f, -20f), 0, Random.Range(20f, 80f)), Random.Range(0f, 360f), .8f);
        }

        // ---- jebel jais: snow ------------------------------------------------------

        /// <summary>The snowy quarter: trees capped with snow, drifts, a pillared vault,
        /// a cable down the slope, and a glowing opening in a rock wall.</summary>
        static void Jais()
        {
            var cold = new Color(0.96f, 0.97f, 1f);
            for (int i = 0; i < 40; i++)
            {
                // Off keeps trees out of the road strip.
                var p = Off(new Vector3(Random.Range(-78f, 78f), 0, Random.Range(-35f, 82f)));
                P("Tree", p, Random.Range(0f, 360f), Random.Range(.8f, 1.1f));
                Ball(p + new Vector3(0, 4.2f, 0), new Vector3(2.6f, 1f, 2.6f), cold, .15f);
            }
            // Drifts use the snow look because Mound reads R.snow.
            for (int i = 0; i < 18; i++) Mound(Off(new Vector3(Random.Range(-78f, 78f), .1f, Random.Range(-40f, 82f))), new Vector3(Random.Range(3f, 7f), 1.2f, Random.Range(3f, 6f)));

            // The vault: four tall pillars under a roof with a glowing cap.
            var stone = new Color(0.55f, 0.58f, 0.62f);
            var vault = new Vector3(60, 0, 70);
            foreach (var o in new[] { new Vector2(-1.5f, -1.5f), new Vector2(1.5f, -1.5f), new Vector2(-1.5f, 1.5f), new Vector2(1.5f, 1.5f) })
                Box(vault + new Vector3(o.x, 6f, o.y), new Vector3(.3f, 12, .3f), stone, true);
            Box(vault + new Vector3(0, 12.2f, 0), new Vector3(4.4f, .4f, 4.4f), stone);
            Box(vault + new Vector3(0, 12.6f, 0), new Vector3(4.4f, .12f, 4.4f), new Color(.95f, .40f, .2f), false, .4f);

            // A single cable strung down the slope.
            Box(vault + new Vector3(-22, 7f, -40), new Vector3(.08f, .08f, 92), new Color(.2f, .2f, .22f)).transform.localRotation = Quaternion.LookRotation(new Vector3(-44, -10, -80));

            // A rock wall with a glowing opening, lit blue.
            var lip = new Vector3(-6, 0, 84);
            Box(lip + new Vector3(0, 3, 0), new Vector3(8, 6, 1.2f), new Color(.4f, .45f, .5f), true);
            // The panel sits 0.65 south of the wall's centre, just past its 0.6 half-depth, on the
            // south face.
            Box(lip + new Vector3(0, 2.2f, -.65f), new Vector3(3.2f, 4.4f, .1f), new Color(.35f, .75f, 1f), false, 1.8f);
            var lit = new GameObject("Vault Light").AddComponent<Light>(); lit.transform.SetParent(root, false);
            lit.transform.position = C + lip + new Vector3(0, 3, -2.5f); lit.type = LightType.Point;
            lit.color = new Color(.5f, .8f, 1f); lit.range = 14; lit.intensity = 2f;

            for (int i = 0; i < 10; i++) P("Rock", new Vector3(40 + Random.Range(-14f, 14), 0, 14 + Random.Range(-12f, 12)), Random.Range(0f, 360f), Random.Range(1.2f, 2.4f));
        }

        // ---- the empty quarter -------------------------------------------------------

        static void EmptyQuarter()
        {
            for (int i = 0; i < 16; i++)
            {
                // A y of -1.6 sinks each dune partly into the ground.
                var p = Off(new Vector3(Random.Range(-75f, 75f), -1.6f, Random.Range(-20f, 82f)));
                // Dunes keep at least 6 units clear of each zone's edge.
                bool clear = false; foreach (var z in R.zones) if ((p - z.local).magnitude < z.radius + 6f) clear = true;
                if (!clear)
                {
                    var h = Mound(p, new Vector3(Random.Range(14f, 26f), Random.Range(4f, 7f), Random.Range(8f, 14f)));
                    h.transform.localRotation = Quaternion.Euler(0, Random.Range(-30f, 30f), 0);
                }
            }

            // An oasis: bright water ringed with palms.
            var water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(4, 4), new Color(.65f, .95f, .95f), .9f, .6f);
            Mats.Surface(PrimitiveType.Cylinder, root, C + new Vector3(-22f, .03f, -64f), new Vector3(12, .02f, 9), water).AddComponent<WaterRipple>();
            // Angles are i radians, 0 to 6. That is almost a full turn, giving seven palms on an
            // 8×7 ellipse around the water.
            for (int i = 0; i < 7; i++) P("Palm", new Vector3(-22 + Mathf.Cos(i) * 8f, 0, -64 + Mathf.Sin(i) * 7f), i * 50f, Random.Range(.85f, 1.1f));

            // A station of half-buried sandstone gateways, with a stall, a skull and bones.
            var stall = new Vector3(-30f, 0, 50f);
            var tan = new Color(.9f, .76f, .56f);
            for (int i = 0; i < 6; i++)
            {
                // This gives two rows of three gateways, at x = -9, 0 and 9 and z = -5 and 5
                // around the stall point.
                var r = stall + new Vector3((i % 3 - 1) * 9f, 0, i / 3 * 10f - 5f);
                Box(r + new Vector3(-1.6f, 1.2f, 0), new Vector3(.7f, 2.4f, .7f), tan);
                Box(r + new Vector3(1.6f, 1.2f, 0), new Vector3(.7f, 2.4f, .7f), tan);
                Box(r + new Vector3(0, 2.6f, 0), new Vector3(4, .6f, .7f), tan * .95f);
                // The mound at -0.6 half-buries each gateway's base.
                Mound(r + new Vector3(0, -.6f, 0), new Vector3(6, 2, 4));
            }
            P("Stall", stall + new Vector3(4f, 0, 14f), 30f, 1f);
            P("Skull", stall + new Vector3(-6f, 0, 3), 0, 1f);
            P("Bones", stall + new Vector3(2f, 0, -8), 70f, 1f);

            // A ring of boulders with bones strewn inside it.
            var jamalC = new Vector3(42f, 0, 58f);
            for (int i = 0; i < 9; i++)
            {
                // Nine boulders are spaced 40° apart on a radius of 12. The yaw of i*40 follows
                // the same step.
                float a = i * Mathf.PI * 2f / 9f;
                P("Boulder", jamalC + new Vector3(Mathf.Cos(a) * 12f, 0, Mathf.Sin(a) * 12f), i * 40, 1.8f);
            }
            for (int i = 0; i < 5; i++) P("Bones", jamalC + new Vector3(Random.Range(-6f, 6f), 0, Random.Range(-6f, 6f)), Random.Range(0f, 360f), 1f);
        }

        // Display name for a quarter's master id.
        public static string MasterName(string id) => id switch
        {
            "khalid" => "Slayer Master Khalid",
            "noura"  => "Slayer Master Noura",
            "salma"  => "Slayer Master Salma",
            "hamad"  => "Slayer Master Hamad",
            _        => "Master Jaber",
        };
    }
}
