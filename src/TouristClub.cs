/*
 * Builds a haunted beach-club area as a tree of primitives, props, lights and effects under one
 * root, and registers the club's eleven-step story quest with its rewards. Build seeds Unity's
 * global random generator, lays the ground and water surfaces, then calls the area builders in
 * turn; each one reads the shared root and places things relative to the club centre. QuestObject
 * links spots in the world (the lanes and the photographs) to the quest's current step, and shows
 * their glow only while that step wants them. Waltz moves the ghostly dancers and the swimmer.
 * ZoneName turns a world position into an area label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>The Tourist Club: a haunted beach club and its story quest, The Last Dance. The quest asks for fishing, cooking and building, finding four old photographs around the pool, mending the bowling lanes and putting several kinds of ghost to rest, ending in the ballroom.</summary>
    public static class TouristClub
    {
        /// <summary>
        /// Each step names a kind and a target plus a required count. The build step also lists
        /// materials and an xp value. The photograph and lanes targets match the ids given to the
        /// QuestObjects that Build places.
        /// </summary>
        public static readonly StoryQuest LastDance = new StoryQuest
        {
            id = "lastdance", name = "The Last Dance", giver = "Marwan",
            lore = "the club was the one place everyone was welcome. Help it remember, and let it rest.",
            steps = new[]
            {
                new StoryQuest.Step{ text="Meet Marwan, the club's last caretaker", kind="talk", target="Marwan", count=1 },
                new StoryQuest.Step{ text="Clear the beach of the drowned lifeguards", kind="kill", target="DrownedLifeguard", count=6 },
                new StoryQuest.Step{ text="Fish 5 hamour off the club pier (Angling)", kind="gather", target="hamour", count=5 },
                new StoryQuest.Step{ text="Cook 3 grilled hamour for the ghosts' last supper (Culinary)", kind="gather", target="grilledhamour", count=3 },
                new StoryQuest.Step{ text="Drive the shades out of the café", kind="kill", target="CafeShade", count=8 },
                new StoryQuest.Step{ text="Repair the bowling lanes: 6 ghaf planks, 2 nails (Masonry)", kind="build", target="lanes", count=1, mats=new[]{("plank_ghaf",6),("nails",2)}, xp=300 },
                new StoryQuest.Step{ text="Put the pinsetter wraiths to rest", kind="kill", target="PinsetterWraith", count=6 },
                new StoryQuest.Step{ text="Find the 4 old photographs around the pool", kind="find", target="photo", count=4 },
                new StoryQuest.Step{ text="Calm the club revenants by the pool", kind="kill", target="ClubRevenant", count=10 },
                new StoryQuest.Step{ text="Enter the ballroom and end The Last Dance", kind="kill", target="LastDancer", count=1 },
                new StoryQuest.Step{ text="Tell Marwan the club is at peace", kind="talk", target="Marwan", count=1 },
            },
            onDone = () => {
                // The gold is skipped when no hero instance exists, but the aura, skill xp, combat
                // xp, banner and sound are still granted.
                var h = Hero.Instance; if (h != null) h.gold += 60000;
                Wardrobe.Grant("aura_memory");
                // Grants 1500 xp to each of the three skills the middle steps use: fishing,
                // cooking and building.
                foreach (var s in new[] { SkillId.Fishing, SkillId.Cooking, SkillId.Construction }) Skills.GainXp(s, 1500);
                foreach (CombatSkill c in new[] { CombatSkill.Attack, CombatSkill.Ranged, CombatSkill.Strength, CombatSkill.Defence, CombatSkill.Hitpoints, CombatSkill.Magic }) Combat.Add(c, 2000);
                RealmHUD.Banner("The Last Dance", "The music stops and the lights come up. +60,000 gold and the Memory of the Club aura.", new Color(.6f, .95f, 1f));
                RealmAudio.Play(Sfx.LevelUp, 1f, .05f);
            },
        };

        /// <summary>
        /// Assigned by Build. Every helper below parents its objects here, so the helpers and area
        /// builders must only run after Build has set it.
        /// </summary>
        static Transform root;
        static readonly Color Concrete = new Color(.78f, .76f, .72f);
        static readonly Color Ghost = new Color(.55f, .95f, 1f);
        static readonly Color Neon = new Color(1f, .35f, .7f);

        /// <summary>
        /// Every local offset in this class is added to this centre, so moving the region moves the
        /// whole club.
        /// </summary>
        public static Vector3 C => Regions.TouristClubCenter;
        /// <summary>
        /// The camp sits 52 units south of the centre, beyond the promenade and the entrance gate.
        /// </summary>
        public static Vector3 Camp => C + new Vector3(0f, 0f, -52f);

        /// <summary>
        /// Because the class has an explicit static constructor, this runs once, before the first
        /// access to any static member. The quest is therefore added to StoryQuest.All exactly
        /// once.
        /// </summary>
        static TouristClub()
        {
            StoryQuest.All.Add(LastDance);
        }

        /// <summary>
        /// Does nothing by itself. Calling it only forces the static constructor to run, so the
        /// quest is registered before Build uses it.
        /// </summary>
        public static void Ensure() { }

        /// <summary>
        /// Box, Cyl, Floor and P take offsets relative to C and parent the result under root.
        /// </summary>
        static GameObject Box(Vector3 local, Vector3 size, Color c, bool solid = false, float emission = 0f)
            => Mats.Prim(PrimitiveType.Cube, root, C + local, size, c, emission, solid);

        static GameObject Cyl(Vector3 local, Vector3 size, Color c, bool solid = false, float emission = 0f)
            => Mats.Prim(PrimitiveType.Cylinder, root, C + local, size, c, emission, solid);

        static GameObject Floor(Vector3 local, Vector3 size, Material m)
            => Mats.Surface(PrimitiveType.Cube, root, C + local, size, m, false);

        static GameObject P(string key, Vector3 local, float yaw, float size = 1f)
            => RealmArt.Prop(key, root, C + local, yaw, size, -1);

        /// <summary>
        /// Adds a point light under root. With flicker set it also attaches a LightPulse component
        /// to the light's object.
        /// </summary>
        static void Lamp(Vector3 local, Color c, float range, float intensity, bool flicker)
        {
            var light = new GameObject("Light").AddComponent<Light>();
            light.transform.SetParent(root, false);
            light.transform.position = C + local;
            light.type = LightType.Point;
            light.color = c;
            light.range = range;
            light.intensity = intensity;
            if (flicker) light.gameObject.AddComponent<LightPulse>();
        }

        /// <summary>
        /// The order matters here. The quest is registered first, then root is created, then the
        /// generator is seeded. Only after that are any of the random scatter calls made.
        /// </summary>
        public static void Build(Transform parent)
        {
            Ensure();
            root = new GameObject("Tourist Club").transform;
            root.SetParent(parent, false);
            // The fixed seed means repeated builds draw the same sequence for the benches, rocks
            // and ghost lights, as long as the calls in between use the same number of draws. It
            // also resets the global generator for any code that runs afterwards.
            UnityEngine.Random.InitState(1972);

            var sand = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(30f, 30f), new Color(.86f, .8f, .7f), .08f, .8f);
            // The surfaces are stacked at rising heights: sand at -.05, tiles at .01, promenade at
            // .02 and the camp strip at .025. Each later layer therefore sits above the one it
            // overlaps.
            Floor(new Vector3(-10f, -.05f, 0f), new Vector3(150f, .1f, 150f), sand);
            var tiles = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(12f, 10f), new Color(.8f, .82f, .8f), .25f, 1f);
            Floor(new Vector3(-5f, .01f, 8f), new Vector3(90f, .02f, 70f), tiles);
            var promenade = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(30f, 2f), new Color(.95f, .9f, .82f), .3f, 1f);
            Floor(new Vector3(-5f, .02f, -32f), new Vector3(110f, .02f, 8f), promenade);
            // The promenade floor spans x -60 to 50 around C, and this short road piece runs only
            // from -58 to -60 at its west end.
            RoadKit.Road(root, new[] { C + new Vector3(-58f, 0f, -32f), C + new Vector3(-60f, 0f, -32f) }, 8f, promenade, null, 0f, false, true, .02f, .22f);
            // This 6 by 20 strip covers z -52 to -32, joining the promenade to the start of the
            // camp road at z -46.
            Floor(new Vector3(-5f, .025f, -42f), new Vector3(6f, .02f, 20f), promenade);
            var water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(20f, 30f), new Color(.55f, .8f, .85f), .95f, .8f);
            // Two ripple surfaces: an east strip covering x 45 to 105, and a south strip covering
            // z -90 to -66.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(75f, .02f, 0f), new Vector3(60f, .02f, 160f), water, false).AddComponent<WaterRipple>();
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(-5f, .015f, -78f), new Vector3(150f, .02f, 24f), water, false).AddComponent<WaterRipple>();

            // Each area builder draws only on root, C and Camp, so their order among themselves
            // only affects the random state, and none of them draw from it directly.
            Camp_();
            Bowling();
            Pool();
            Cafe();
            Ballroom();
            Pier();

            // ghostly dancers circling the ballroom floor
            for (int i = 0; i < 6; i++)
            {
                // The six angles are 60 degrees apart on an ellipse: 6 units across x and 5 along
                // z, around the ballroom centre at z 40. For example, i = 1 gives x = 3 and z ≈
                // 44.33.
                float ang = i * Mathf.PI * 2f / 6f;
                var dancer = new GameObject("Memory dancer").transform;
                dancer.SetParent(root, false);
                dancer.position = C + new Vector3(Mathf.Cos(ang) * 6f, .05f, 40f + Mathf.Sin(ang) * 5f);
                // Even indices use one model and odd indices the other. The tint has channels
                // above 1. The loop only starts if a model was built.
                var anim = RealmArt.Build(i % 2 == 0 ? "TownCleric" : "TownMonk", dancer, 1f, new Color(.7f, 1.4f, 1.7f));
                if (anim != null) anim.Loop("idle", .6f);
                // Waltz keeps each dancer's own distance from the centre, so the starting ellipse
                // points become circles of slightly different radii.
                dancer.gameObject.AddComponent<Waltz>().centre = C + new Vector3(0f, 0f, 40f);
            }

            // The swimmer starts 6 units east of its circle centre at (2, 4). That circle stays
            // inside the pool basin, which is centred there and is 16.8 wide.
            var swimmer = new GameObject("Memory swimmer").transform;
            swimmer.SetParent(root, false);
            swimmer.position = C + new Vector3(8f, .05f, 4f);
            var swimAnim = RealmArt.Build("TownRanger", swimmer, 1f, new Color(.7f, 1.4f, 1.7f));
            if (swimAnim != null) swimAnim.Loop("move", .5f);
            swimmer.gameObject.AddComponent<Waltz>().centre = C + new Vector3(2f, 0f, 4f);

            // toppled benches and rocks
            for (int i = 0; i < 26; i++)
            {
                var pos = new Vector3(UnityEngine.Random.Range(-44f, 40f), 0f, UnityEngine.Random.Range(-24f, 54f));
                var prop = P(i % 3 == 0 ? "Bench" : "Rock", pos, UnityEngine.Random.Range(0f, 360f), i % 3 == 0 ? 1f : UnityEngine.Random.Range(.4f, .8f));
                // For benches this replaces the yaw passed to P with a 60 to 110 degree tilt on x,
                // so they lie toppled.
                if (prop != null && i % 3 == 0)
                    prop.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(60f, 110f), UnityEngine.Random.Range(0f, 360f), 0f);
            }

            // Fourteen aura anchors are placed 1.5 units up, over roughly the same area as the
            // scattered props.
            for (int i = 0; i < 14; i++)
            {
                var pos = new Vector3(UnityEngine.Random.Range(-45f, 40f), 1.5f, UnityEngine.Random.Range(-25f, 55f));
                var glow = new GameObject("Ghost light").transform;
                glow.SetParent(root, false);
                glow.position = C + pos;
                FxParticles.Aura(glow, Vector3.zero, new Color(Ghost.r, Ghost.g, Ghost.b, .5f), 1.2f, 4f, .25f, true);
            }
        }

        static void Camp_()
        {
            // The waystone, the round paving disc under it and the end of the camp road all sit
            // near Camp + (-8, 0, -4). The road stops 2 units north of the stone.
            Waystone.Build(root, "touristclub", "The Tourist Club", "Haunted  ·  combat 50-80  ·  The Last Dance", Camp + new Vector3(-8f, 0f, -4f), 90f);
            var paving = Mats.Surface(ProcTex.PavingAlbedo, ProcTex.PavingNormal, new Vector2(1f, 1f), new Color(.97f, .93f, .82f), .2f, 1f);
            // The road runs from the end of the promenade strip at z -46 down to the camp.
            RoadKit.Road(root, new[] { C + new Vector3(-5f, 0f, -46f), C + new Vector3(-6f, 0f, -51f), Camp + new Vector3(-8f, 0f, -2f) }, 4f, paving, null, 0f, false, true, .05f, .22f);
            Mats.Surface(PrimitiveType.Cylinder, root, Camp + new Vector3(-8f, .045f, -4f), new Vector3(7f, .02f, 7f), paving, false);
            // Marwan is spawned as the quest giver at the camp.
            TownNpc.Spawn(root, "TownMonk", Camp + new Vector3(5f, 0f, 2f), 200f, "Marwan", "The club's last caretaker", NpcRole.QuestGiver, null, "marwan");
            P("Bench", new Vector3(8f, 0f, -50f), 0f);
            P("Lantern", new Vector3(2f, 0f, -48f), 0f);
            Lamp(new Vector3(3f, 3f, -50f), new Color(1f, .8f, .5f), 12f, 1.4f, false);

            // entrance gate with its sign, one letter missing
            Box(new Vector3(-5f, 2.2f, -28f), new Vector3(.4f, 4.4f, .4f), Concrete, true);
            Box(new Vector3(7f, 2.2f, -28f), new Vector3(.4f, 4.4f, .4f), Concrete, true);
            Box(new Vector3(1f, 4.6f, -28f), new Vector3(13f, 1.1f, .4f), Concrete);
            // There are twelve letter slots .95 apart from x -4.2, ending at 6.25. Slot 7 is
            // skipped, leaving eleven plates. Slots 0, 3, 6 and 9 glow at .6 and the rest at .15.
            for (int i = 0; i < 12; i++)
            {
                if (i == 7) continue;
                Box(new Vector3(-4.2f + i * .95f, 4.6f, -28.25f), new Vector3(.55f, .6f, .05f), new Color(.35f, .75f, .8f), false, i % 3 == 0 ? .6f : .15f);
            }
        }

        static void Bowling()
        {
            // Offset by this origin, the back wall stands at z 21 and the side wall at x -45
            // around C.
            var o = new Vector3(-30f, 0f, 5f);
            Box(o + new Vector3(0f, 2f, 16f), new Vector3(30f, 4f, .5f), Concrete, true);
            Box(o + new Vector3(-15f, 2f, 0f), new Vector3(.5f, 4f, 32f), Concrete, true);
            var wood = Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(1f, 8f), new Color(1.15f, 1f, .85f), .85f, .6f);
            for (int lane = 0; lane < 4; lane++)
            {
                // The lanes are centred at x -9, -3, 3 and 9, each 2.6 wide. The two dark strips
                // sit 1.6 either side of each lane.
                float x = -9f + lane * 6f;
                Mats.Surface(PrimitiveType.Cube, root, C + o + new Vector3(x, .04f, 2f), new Vector3(2.6f, .04f, 24f), wood, false);
                Box(o + new Vector3(x - 1.6f, .03f, 2f), new Vector3(.5f, .02f, 24f), new Color(.15f, .14f, .13f));
                Box(o + new Vector3(x + 1.6f, .03f, 2f), new Vector3(.5f, .02f, 24f), new Color(.15f, .14f, .13f));
                for (int pin = 0; pin < 6; pin++)
                {
                    // pin % 3 - 1 gives -1, 0 or 1, times .35 across the lane. pin / 3 picks row 0
                    // or 1, at z 13 or 13.4. So each lane gets two rows of three.
                    var go = Mats.Prim(PrimitiveType.Capsule, root, C + o + new Vector3(x + (pin % 3 - 1) * .35f, .25f, 13f + pin / 3 * .4f), new Vector3(.16f, .25f, .16f), new Color(.95f, .93f, .9f), 0f, false);
                    // A pin is toppled when (pin + lane) % 3 is 0. In lane 0 that is pins 0 and 3;
                    // in lane 1 it is pins 2 and 5.
                    if ((pin + lane) % 3 == 0) go.transform.rotation = Quaternion.Euler(90f, pin * 40f, 0f);
                }
            }
            Box(o + new Vector3(0f, 3.2f, 15.6f), new Vector3(8f, .9f, .1f), Neon, false, 1.4f);
            Lamp(o + new Vector3(0f, 3f, 14f), Neon, 10f, 1.4f, true);
            // Its id matches the build step's target, so it only responds while that step is
            // current.
            QuestObject.Create(root, C + o + new Vector3(0f, 0f, -11f), "lanes", "Repair the bowling lanes", new Color(1f, .8f, .4f));
        }

        static void Pool()
        {
            var o = new Vector3(2f, 0f, 4f);
            var marble = Mats.Surface(ProcTex.MarbleAlbedo, ProcTex.MarbleNormal, new Vector2(4f, 2f), new Color(.9f, .92f, .92f), .6f, .6f);
            // Four solid marble curbs frame the pool. The basin inside them is 16.8 by 14.8.
            foreach (var (pos, size) in new[]
            {
                (new Vector3(0f, .25f, 8f), new Vector3(18f, .5f, 1.2f)),
                (new Vector3(0f, .25f, -8f), new Vector3(18f, .5f, 1.2f)),
                (new Vector3(-9f, .25f, 0f), new Vector3(1.2f, .5f, 17f)),
                (new Vector3(9f, .25f, 0f), new Vector3(1.2f, .5f, 17f)),
            })
                Mats.Surface(PrimitiveType.Cube, root, C + o + pos, size, marble, true);

            var basin = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(6f, 5f), new Color(.45f, .62f, .62f), .3f, 1.2f);
            Mats.Surface(PrimitiveType.Cube, root, C + o + new Vector3(0f, .03f, 0f), new Vector3(16.8f, .02f, 14.8f), basin, false);
            Box(o + new Vector3(0f, .6f, -10.2f), new Vector3(1f, .12f, 4f), new Color(.9f, .9f, .88f));
            // The first three benches face east from x -12 and the last three face west from x 12,
            // at z -6, 0 and 6.
            for (int i = 0; i < 6; i++)
                P("Bench", o + new Vector3(i < 3 ? -12f : 12f, 0f, -6f + i % 3 * 6f), i < 3 ? 90f : 270f);

            // Each photograph's array index becomes its QuestObject index. QuestObject.Relevant
            // uses that index to hide the ones already picked up.
            var photos = new[] { new Vector3(-12f, 0f, 9f), new Vector3(12f, 0f, 9f), new Vector3(-12f, 0f, -10f), new Vector3(12f, 0f, -10f) };
            for (int i = 0; i < photos.Length; i++)
                QuestObject.Create(root, C + o + photos[i], "photo", "An old photograph", Ghost, i);
            Lamp(o + new Vector3(0f, 4f, 0f), Ghost, 18f, 1.2f, true);
        }

        static void Cafe()
        {
            // Placed here, the deck spans x 21 to 39, which falls inside ZoneName's café band of
            // d.x greater than 20.
            var o = new Vector3(30f, 0f, -6f);
            var deck = Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(4f, 3f), new Color(.9f, .8f, .7f), .3f, 1f);
            Mats.Surface(PrimitiveType.Cube, root, C + o + new Vector3(0f, .05f, 0f), new Vector3(18f, .1f, 16f), deck, false);
            Box(o + new Vector3(0f, 3.2f, 0f), new Vector3(18f, .15f, 16f), new Color(.7f, .3f, .25f));
            // The four roof posts stand .5 inside the corners of the 18 by 16 deck.
            foreach (var (x, z) in new[] { (-8.5f, -7.5f), (8.5f, -7.5f), (-8.5f, 7.5f), (8.5f, 7.5f) })
                Cyl(o + new Vector3(x, 1.6f, z), new Vector3(.25f, 1.6f, .25f), Concrete, true);
            for (int i = 0; i < 6; i++)
            {
                // A 3 by 2 grid of tables: x at -5, 0 and 5, and z at -3.5 and 3.5.
                var t = o + new Vector3(-5f + i % 3 * 5f, 0f, -3.5f + i / 3 * 7f);
                Cyl(t + new Vector3(0f, .75f, 0f), new Vector3(1.2f, .04f, 1.2f), new Color(.92f, .9f, .85f));
                Cyl(t + new Vector3(0f, .38f, 0f), new Vector3(.12f, .38f, .12f), new Color(.3f, .3f, .3f));
                P("Lantern", t + new Vector3(0f, .79f, 0f), 0f, .3f);
            }
            Box(o + new Vector3(-7.5f, .6f, 0f), new Vector3(1f, 1.2f, 8f), new Color(.45f, .3f, .2f), true);
            // Gives the cooking step a fire right in the café.
            CookingFire.Create(root, C + o + new Vector3(-6f, 0f, 6f), true);
            Lamp(o + new Vector3(0f, 2.6f, 0f), new Color(1f, .7f, .4f), 12f, 1f, true);
        }

        static void Ballroom()
        {
            // The south wall is built as two 14-wide pieces covering x -18 to -4 and 4 to 18. That
            // leaves an 8-unit doorway centred on x 0.
            var o = new Vector3(0f, 0f, 40f);
            var marble = Mats.Surface(ProcTex.MarbleAlbedo, ProcTex.MarbleNormal, new Vector2(5f, 4f), Color.white, .8f, .6f);
            Mats.Surface(PrimitiveType.Cube, root, C + o + new Vector3(0f, .04f, 0f), new Vector3(36f, .04f, 26f), marble, false);
            Box(o + new Vector3(0f, 2.5f, 13f), new Vector3(36f, 5f, .6f), Concrete, true);
            Box(o + new Vector3(-18f, 2.5f, 0f), new Vector3(.6f, 5f, 26f), Concrete, true);
            Box(o + new Vector3(18f, 2.5f, 0f), new Vector3(.6f, 5f, 26f), Concrete, true);
            Box(o + new Vector3(-11f, 2.5f, -13f), new Vector3(14f, 5f, .6f), Concrete, true);
            Box(o + new Vector3(11f, 2.5f, -13f), new Vector3(14f, 5f, .6f), Concrete, true);
            Box(o + new Vector3(0f, .4f, 10f), new Vector3(14f, .8f, 4f), new Color(.35f, .12f, .15f), true);
            // Five columns 6.5 apart, from x -13 to 13, stand just in front of the north wall.
            for (int i = -2; i <= 2; i++)
                Cyl(o + new Vector3(i * 6.5f, 2.5f, 11.8f), new Vector3(.6f, 2.5f, .6f), new Color(.92f, .88f, .8f));
            foreach (float x in new[] { -8f, 8f })
            {
                var ring = new GameObject("Chandelier");
                ring.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(1.6f, .08f, 48, 8, 1f);
                ring.AddComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(.9f, .72f, .32f), .6f);
                ring.transform.SetParent(root, false);
                ring.transform.position = C + o + new Vector3(x, 4.2f, 0f);
                // Each chandelier's light hangs .4 below its ring.
                Lamp(o + new Vector3(x, 3.8f, 0f), new Color(.75f, .95f, 1f), 14f, 1.6f, true);
            }
        }

        static void Pier()
        {
            var wood = Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(1f, 8f), new Color(.85f, .75f, .6f), .25f, 1f);
            // The pier deck spans x 35 to 65 at z -38. The six posts run from x 37 to 64.5.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(50f, .3f, -38f), new Vector3(30f, .15f, 3.5f), wood, true);
            for (int i = 0; i < 6; i++)
                Cyl(new Vector3(37f + i * 5.5f, .1f, -36.5f), new Vector3(.3f, .6f, .3f), new Color(.35f, .25f, .18f));
            // Both spots yield hamour for the fishing step. Only the first also offers the second
            // species.
            GatherNode.FishingSpot(root, C + new Vector3(66f, .05f, -38f), new[] { "hamour", "safi" });
            GatherNode.FishingSpot(root, C + new Vector3(44f, .05f, -44f), new[] { "hamour" });
        }

        /// <summary>
        /// The tests run in order and the first match wins, and no outer bound is checked, so every
        /// position gets a label. The camp radius is tested first because Camp lies at d.z = -52,
        /// which would otherwise read as the beach. Example: C + (30, 0, -40) is over 12 from Camp,
        /// not beyond z 26, has x above 20 and z below -30, so it is the pier.
        /// </summary>
        public static string ZoneName(Vector3 p)
        {
            var d = p - C;
            if ((p - Camp).magnitude < 12f) return "The Tourist Club  ·  promenade (safe)";
            if (d.z > 26f) return "The Tourist Club  ·  the ballroom";
            if (d.x < -14f) return "The Tourist Club  ·  the bowling lanes";
            if (d.x > 20f) return d.z < -30f ? "The Tourist Club  ·  the pier" : "The Tourist Club  ·  the café";
            if (d.z < -26f) return "The Tourist Club  ·  the beach";
            return "The Tourist Club  ·  the pool";
        }
    }

    /// <summary>Slowly circles a point, facing along the circle.</summary>
    public class Waltz : MonoBehaviour
    {
        /// <summary>
        /// Set by the caller right after AddComponent. Until then the object circles the world
        /// origin.
        /// </summary>
        public Vector3 centre;

        void Update()
        {
            // 14 degrees per second is a full circle in about 25.7 seconds. RotateAround also
            // turns the object, but the next lines overwrite the rotation.
            transform.RotateAround(centre, Vector3.up, 14f * Time.deltaTime);
            // The cross product of up with the radius points along the direction of travel. At
            // radius +x it gives -z, which is where a positive turn about up carries the object.
            var tangent = Vector3.Cross(Vector3.up, transform.position - centre);
            // When the object is within .1 horizontally of the centre, the tangent is too short to
            // face along, so the rotation is left as it is.
            if (tangent.sqrMagnitude > .01f) transform.rotation = Quaternion.LookRotation(tangent.normalized);
        }
    }

    /// <summary>An interactable object that advances the club's story quest while its step is current.</summary>
    public class QuestObject : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Compared with the current step's target. It is also the key passed to StoryQuest.Use.
        /// </summary>
        public string id;
        public string label;
        /// <summary>
        /// Only used by photographs, to tell them apart in the taken set.
        /// </summary>
        public int index;
        /// <summary>
        /// Holds the visible parts. Update hides it whenever the object is not relevant.
        /// </summary>
        GameObject look;

        /// <summary>
        /// Shared by every photograph and carried over between builds in the same session; it is
        /// rebuilt from the quest's progress whenever the two disagree.
        /// </summary>
        static readonly HashSet<int> taken = new HashSet<int>();

        public string Prompt => label;
        public Vector3 Position => transform.position;

        /// <summary>
        /// Interact does nothing unless Relevant. StoryQuest.Use returns an error message or null,
        /// and a photograph's index is recorded only after a successful use.
        /// </summary>
        public void Interact()
        {
            if (!Relevant) return;
            string err = StoryQuest.Use(id);
            if (err != null) { RealmGame.Toast(err, new Color(1f, .6f, .45f)); return; }
            if (id == "photo")
            {
                taken.Add(index);
                RealmGame.Toast("You pick up an old photograph: a crowded dance floor, 1979.", new Color(.6f, .95f, 1f));
                return;
            }
            if (id == "lanes")
                RealmGame.Toast("The lanes are mended. Somewhere a pin falls over on its own.", new Color(1f, .85f, .5f));
        }

        /// <summary>
        /// Non-photo objects are relevant whenever the active quest's current target equals their
        /// id. q.Current is read only after Active has been checked.
        /// </summary>
        bool Relevant
        {
            get
            {
                var q = TouristClub.LastDance;
                if (!q.Active || q.Current.target != id) return false;
                if (id != "photo") return true;
                // after a reload, treat the first photographs as already taken
                if (taken.Count != q.Progress)
                {
                    taken.Clear();
                    for (int i = 0; i < q.Progress; i++) taken.Add(i);
                }
                return !taken.Contains(index);
            }
        }

        /// <summary>
        /// Registration follows the component's enabled state, so disabled objects drop out of the
        /// interactable list.
        /// </summary>
        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);

        void Update()
        {
            if (look == null) return;
            // Relevant is checked every frame, but SetActive is only called when the visible state
            // actually changes.
            bool show = Relevant;
            if (look.activeSelf != show) look.SetActive(show);
        }

        /// <summary>
        /// Every object gets a glow ring and an aura under its Look child. Only photographs also
        /// get a frame and a post. Index defaults to 0 for objects that do not need one.
        /// </summary>
        public static QuestObject Create(Transform parent, Vector3 pos, string id, string label, Color glow, int index = 0)
        {
            var go = new GameObject("Quest " + id);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            var q = go.AddComponent<QuestObject>();
            q.id = id;
            q.label = label;
            q.index = index;
            q.look = new GameObject("Look");
            q.look.transform.SetParent(go.transform, false);
            if (id == "photo")
            {
                Mats.Prim(PrimitiveType.Cube, q.look.transform, new Vector3(0f, 1f, 0f), new Vector3(.6f, .45f, .04f), new Color(.95f, .92f, .85f), .4f, false);
                Mats.Prim(PrimitiveType.Cylinder, q.look.transform, new Vector3(0f, .45f, 0f), new Vector3(.08f, .45f, .08f), new Color(.3f, .3f, .3f), 0f, false);
            }
            var ring = new GameObject("Glow");
            ring.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(.8f, .03f, 40, 6, .3f);
            ring.AddComponent<MeshRenderer>().sharedMaterial = Mats.Solid(glow, 1.6f);
            ring.transform.SetParent(q.look.transform, false);
            ring.transform.localPosition = Vector3.up * .05f;
            FxParticles.Aura(q.look.transform, Vector3.up * .6f, new Color(glow.r, glow.g, glow.b, .6f), .6f, 6f, .3f, true);
            return q;
        }
    }
}
