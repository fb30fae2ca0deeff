/*
 * Sets up four combat-line dungeons as a static table, each placed on a row east of a shared
 * dungeon origin, with its start, boss and exit points derived from its index. Build lays out
 * every arena's floor, fence, themed props and lights under one parent. Enter checks combat level,
 * makes sure a living boss stands at the boss point, then starts the travel coroutine to the start
 * point. OnBossKilled maps a dead enemy's type back to its dungeon and scatters gold and gear
 * around the body. Boss instances live in a static map keyed by dungeon id and shared across
 * entries, so a boss that is still alive is reused rather than spawned again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // ============================================================================
    // CLASS DUNGEONS (v16)
    // One secret dungeon per combat line. Each has a boss weak to its line.
    // Defeat it and a RELIC may drop — a legendary weapon nobody else can make.
    //
    //   Saqr             is hardest against Ranged       -> The Falconer's Roost
    //   SandChampion     is hardest against Melee        -> Hall of the Sand Kings
    //   StarReader       is hardest against Magic        -> The Oasis Observatory
    //   Faceless         is hardest against Assassin     -> The Silent Souq
    //
    // Access: needs combat level 70.
    // ============================================================================
    public class ClassDungeon
    {
        /// <summary>
        /// id keys the boss map, the boss net id and the travel tag, so each entry needs a distinct
        /// one.
        /// </summary>
        public string id, name, lore;
        /// <summary>
        /// The line drives the arena theme in Arena, the gear class and relic in OnBossKilled, and
        /// the names shown by DropPreview.
        /// </summary>
        public Combat.Line focus;
        /// <summary>
        /// Of matches a dead enemy to its dungeon by this type and returns the first hit, so only
        /// the first of two dungeons sharing a boss type would ever be found.
        /// </summary>
        public EnemyType boss;
        /// <summary>
        /// Slot along the dungeon row; it alone spaces the arenas, so indices must differ.
        /// </summary>
        public int index;

        /// <summary>
        /// Centres sit 120 units apart along x from the shared origin: index 2 lands at origin +
        /// (240, 0, 0), far wider than the 19.5-radius fence ring.
        /// </summary>
        public Vector3 Center => Regions.DungeonsCenter + new Vector3(index * 120f, 0, 0);
        /// <summary>
        /// The arrival point is 12 units south of the centre, inside the fence and just north of
        /// the exit door at -15.
        /// </summary>
        public Vector3 Start => Center + new Vector3(0, 0, -12f);
        /// <summary>
        /// The boss stands 6 units north of the centre, so an arriving hero starts 18 units from
        /// it.
        /// </summary>
        public Vector3 BossPoint => Center + new Vector3(0, 0, 6f);
    }

    public static class ClassDungeons
    {
        /// <summary>
        /// Build walks this array to lay out every arena, and index here decides where each one
        /// goes.
        /// </summary>
        public static readonly ClassDungeon[] All =
        {
            new ClassDungeon { id = "roost",      index = 0, name = "The Falconer's Roost", focus = Combat.Line.Ranged,  boss = EnemyType.Saqr,
                lore = "A tower of perches and wind. Built for archers: Saqr takes far more damage from ranged attacks." },
            new ClassDungeon { id = "sandhall",   index = 1, name = "Hall of the Sand Kings", focus = Combat.Line.Melee, boss = EnemyType.SandChampion,
                lore = "A duelling hall under the dunes. Built for warriors: the Champion only respects melee." },
            new ClassDungeon { id = "observatory",index = 2, name = "The Oasis Observatory", focus = Combat.Line.Magic,  boss = EnemyType.StarReader,
                lore = "An observatory of brass and starlight. Built for mages: the Star-Reader's shield breaks under magic." },
            new ClassDungeon { id = "silentsouq", index = 3, name = "The Silent Souq", focus = Combat.Line.Assassin,     boss = EnemyType.Faceless,
                lore = "Shuttered stalls and long shadows. Built for assassins: the Faceless can only be hurt properly up close and fast." },
        };

        public const int CombatReq = 70;

        /// <summary>
        /// Any line other than Melee, Ranged or Assassin falls through to Mage.
        /// </summary>
        public static string LineName(Combat.Line l) => l == Combat.Line.Melee ? "Warrior"
             : l == Combat.Line.Ranged ? "Ranger" : l == Combat.Line.Assassin ? "Assassin" : "Mage";

        /// <summary>
        /// This is display text only and feeds none of the rolls in OnBossKilled, so a change to
        /// drop odds there needs a matching edit here.
        /// </summary>
        public static string DropPreview(ClassDungeon d)
            => $"Ascendant {LineName(d.focus)} gear, always Rare or better (Legendary 8%)  ·  Mythic {LineName(d.focus)} pieces 20%  ·  the {LineName(d.focus)} relic weapon 5%  ·  30,000 to 60,000 gold";

        /// <summary>
        /// Returns null for any enemy type that is not a dungeon boss, which lets callers ignore
        /// ordinary kills.
        /// </summary>
        public static ClassDungeon Of(EnemyType t) => Array.Find(All, d => d.boss == t);

        // Access gate — says what it needs when it refuses.
        public static bool CanEnter(out string why)
        {
            // why stays null on success, so callers only have text to show when entry is refused.
            why = null;
            // The admin unlock skips the level check entirely.
            if (Admin.Unlocked) return true;
            // Example: at combat level 64 this refuses with "Needs combat level 70 (you are 64)".
            if (Combat.CombatLevel < CombatReq)
            { why = $"Needs combat level {CombatReq} (you are {Combat.CombatLevel})"; return false; }
            return true;
        }

        public static void Enter(Hero hero, ClassDungeon d)
        {
            // Without a hero or a game instance there is nothing to run the travel coroutine on,
            // so entry quietly does nothing.
            if (hero == null || RealmGame.Instance == null) return;
            // A refusal shows its reason as a toast and leaves the hero where they are.
            if (!CanEnter(out string why)) { RealmGame.Toast(why); return; }
            // A boss is spawned only when none is recorded, the stored one is null or it has died;
            // a living boss from an earlier visit stays as it is.
            if (!bosses.TryGetValue(d.id, out var b) || b == null || b.Health.Dead)
                bosses[d.id] = Enemy.Spawn(d.boss, d.BossPoint, 13);
            // The net id is set on every entry, whether the boss was just spawned or reused, as
            // "d" followed by the dungeon id.
            if (bosses[d.id] != null) bosses[d.id].netId = "d" + d.id;
            // Travel runs as a coroutine on the game instance, so the hero arrives over later
            // frames, after the boss already exists.
            RealmGame.Instance.StartCoroutine(Waystone.TravelTo(hero, d.Start, d.name, d.lore, "dungeon-" + d.id));
        }

        // Called when a dungeon boss dies.
        public static void OnBossKilled(Enemy e)
        {
            // The type lookup decides whether this death was a dungeon boss at all.
            var d = Of(e.type);
            if (d == null) return;
            var cls = Combat.ClassOf(d.focus);
            // Loot scatters around where the body fell, not around the fixed boss point.
            var center = e.transform.position;

            // Scattered loot: one purse of 30,000 to 60,000 gold and two pieces (Legendary 8%).
            Vector3 Near()
            {
                // insideUnitCircle scaled by 2.5 gives a point up to 2.5 units away on the ground
                // plane, and each call rolls afresh so drops do not stack on one spot.
                Vector2 f = UnityEngine.Random.insideUnitCircle * 2.5f;
                return center + new Vector3(f.x, 0, f.y);
            }
            // Integer Range excludes its upper bound, so passing 60001 makes 60,000 itself a
            // possible amount.
            LootDrop.SpawnGold(Near(), UnityEngine.Random.Range(30000, 60001));
            // Two tier-7 pieces are rolled separately: each is Legendary on 8% of rolls and Epic
            // otherwise.
            for (int i = 0; i < 2; i++)
                LootDrop.SpawnItem(Near(), Combat.Create(7, Combat.RandomSlot(cls), UnityEngine.Random.value < 0.08f ? Rarity.Legendary : Rarity.Epic, cls));

            // The extra rolls below are independent, so the tier-8 piece and the relic drop
            // together on 0.20 × 0.05 = 1% of kills.
            if (UnityEngine.Random.value < 0.20f)      // a Mythic piece
                LootDrop.SpawnItem(Near(), Combat.Create(8, Combat.RandomSlot(cls), Rarity.Legendary, cls));
            if (UnityEngine.Random.value < 0.05f)      // the relic — ~1 in 20 clears
            {
                // The relic is built from the dungeon's line rather than from the gear class, so
                // each dungeon yields one relic kind.
                LootDrop.SpawnItem(Near(), Combat.CreateRelic(d.focus));
                RealmHUD.Banner("RELIC DROP", Combat.CreateRelic(d.focus).name + "!", new Color(1, 0.55f, 0.15f));
            }
            // This toast shows on every boss kill, whatever dropped.
            RealmGame.Toast(e.displayName + " falls. " + d.name + " is quiet... until you return.", UIKit.Accent2);
        }

        // ---------------------------------------------------------------- build
        public static void Build(Transform parent)
        {
            // All arenas share one root under the given parent; passing false keeps the root's
            // local transform at the parent's origin.
            var root = new GameObject("Class Dungeons").transform;
            root.SetParent(parent, false);
            // Each call adds a complete new set of arenas, so Build should run once.
            foreach (var d in All) Arena(root, d);
        }

        static void Arena(Transform root, ClassDungeon d)
        {
            // Every position below is an offset from this centre, so an arena moves only through
            // its index or the shared origin.
            var c = d.Center;
            // Takes an offset from the centre, not a world position; the souq lanterns convert
            // with pos - c for that reason.
            void Light(Vector3 local, Color col, float range, float inten)
            {
                var l = new GameObject("Dungeon Light").AddComponent<Light>();
                l.transform.SetParent(root, false);
                l.transform.position = c + local;
                l.type = LightType.Point; l.color = col; l.range = range; l.intensity = inten;
            }

            // Floor tiled in a shape of the class.
            Color floor = d.focus == Combat.Line.Magic ? new Color(0.12f, 0.14f, 0.28f)
                        : d.focus == Combat.Line.Assassin ? new Color(0.24f, 0.2f, 0.22f) // shuttered gold -> dark
                        : d.focus == Combat.Line.Ranged ? new Color(0.88f, 0.76f, 0.56f)
                        : new Color(0.74f, 0.68f, 0.6f);
            // The per-line floor colour tints a shared marble texture tiled 5 × 5.
            var tile = Mats.Surface(ProcTex.MarbleAlbedo, ProcTex.MarbleNormal, new Vector2(5, 5), floor, 0.7f, 0.7f);
            // The floor disc sits 0.02 above the centre so it draws over the dark paving square
            // placed below it at -0.06.
            Mats.Surface(PrimitiveType.Cylinder, root, c + new Vector3(0, 0.02f, 0), new Vector3(38, 0.02f, 38), tile);
            // A dark step of paving under the floor.
            Mats.Surface(PrimitiveType.Cube, root, c + new Vector3(0, -0.06f, 0), new Vector3(110, 0.1f, 110),
                Mats.Solid(new Color(0.03f, 0.025f, 0.03f)));

            // A simple arena wall (low fence) so it reads as a place to fight.
            Color wall = d.focus == Combat.Line.Ranged ? new Color(0.82f, 0.68f, 0.48f)
                       : d.focus == Combat.Line.Magic ? new Color(0.25f, 0.25f, 0.35f)
                       : new Color(0.45f, 0.4f, 0.36f);
            // Forty cube segments approximate a circle of radius 19.5 around the centre.
            for (int seg = 0; seg < 40; seg++)
            {
                // a and b are the start and end angles of one 9-degree slice.
                float a = seg * Mathf.PI * 2 / 40, b = (seg + 1) * Mathf.PI * 2 / 40;
                // Angles run from +z, with Sin for x and Cos for z, the same convention as the
                // column rings below.
                var p1 = new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * 19.5f;
                var p2 = new Vector3(Mathf.Sin(b), 0, Mathf.Cos(b)) * 19.5f;
                // Each segment sits at its chord midpoint, raised 1.6 so a 3.2-tall cube rests on
                // the floor; the chord is 2 × 19.5 × sin 4.5° ≈ 3.06, and the extra 0.1 lets
                // neighbours overlap without gaps.
                var w = Mats.Prim(PrimitiveType.Cube, root, c + (p1 + p2) * 0.5f + Vector3.up * 1.6f,
                                  new Vector3(1f, 3.2f, (p2 - p1).magnitude + 0.1f), wall, 0f, true);
                // LookRotation aims the segment's local z, its long side, along the chord.
                w.transform.rotation = Quaternion.LookRotation((p2 - p1).normalized);
                // Collider size is in local units, so a y of 4 against the cube mesh's height of 1
                // makes the blocking box four times the visible wall's height, while x and z keep
                // the mesh footprint.
                w.GetComponent<BoxCollider>().size = new Vector3(1, 4f, 1);
            }
            // Brass is shared by the columns, the dais plate and the observatory rings.
            var brass = new Color(0.83f, 0.65f, 0.29f);

            // The default branch is the one Assassin takes.
            switch (d.focus)
            {
                case Combat.Line.Ranged:    // a tower of perches
                    // Six perch columns stand every 60° on a radius-13 ring, inside the fence.
                    for (int i = 0; i < 6; i++)
                    {
                        float ang = i * 60f * Mathf.Deg2Rad;
                        var p = c + new Vector3(Mathf.Sin(ang) * 13f, 0, Mathf.Cos(ang) * 13f);
                        Column.Create(root, p, 7f, 0.45f, new Color(0.8f, 0.74f, 0.64f), brass);
                        // The rod sits 7.6 up on a 7-tall column; the 90° roll lays the cylinder
                        // flat, and the i × 60 yaw turns it with its column's angle.
                        Mats.Prim(PrimitiveType.Cylinder, root, p + Vector3.up * 7.6f, new Vector3(0.15f, 1.4f, 0.15f), new Color(0.4f, 0.28f, 0.18f), 0f, false).transform.rotation = Quaternion.Euler(0f, i * 60f, 90f);
                    }
                    FxParticles.Aura(root, c + Vector3.up * 4f, new Color(1, 1, 1, .35f), 12f, 18f, 0.6f);   // wind
                    Light(Vector3.up * 12, new Color(0.85f, 1f, 0.9f), 40, 1.6f);
                    break;
                case Combat.Line.Melee:     // a duelling hall: arches, banners, bare sand
                    // Ten columns at 36° steps are offset by half a step, so the first stands at
                    // 18° and none stands straight north in front of the dais.
                    for (int i = 0; i < 10; i++)
                    {
                        float ang = (i + 0.5f) * 36f * Mathf.Deg2Rad;
                        Column.Create(root, c + new Vector3(Mathf.Sin(ang) * 15f, 0, Mathf.Cos(ang) * 15f), 6f, 0.5f, new Color(0.9f, 0.78f, 0.55f), brass);
                    }
                    // The dais is at the north edge (z = 15), with a brass plate behind it at z =
                    // 16.2 and banners either side at x = ±5.
                    Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(0, 0.5f, 15), new Vector3(6, 1, 3), new Color(0.7f, 0.56f, 0.36f), 0f, true);   // dais
                    Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(0, 2.5f, 16.2f), new Vector3(3, 3.5f, 0.6f), brass, 0.3f, false);
                    RealmArt.Prop("CBanner", root, c + new Vector3(-5, 0.2f, 17), 180, 0.7f, -1);
                    RealmArt.Prop("CBanner", root, c + new Vector3(5, 0.2f, 17), 180, 0.7f, -1);
                    Light(Vector3.up * 8, new Color(1f, 0.8f, 0.55f), 36, 1.8f);
                    break;
                case Combat.Line.Magic:     // an observatory: rings and a star
                    // Three rings of 28 brass cubes float around height 7, with radii 6, 7.2 and
                    // 8.4.
                    for (int ring = 0; ring < 3; ring++)
                        for (int i = 0; i < 28; i++)
                        {
                            float a = i * Mathf.PI * 2 / 28f;
                            float rad = 6f + ring * 1.2f;
                            // Tilt makes a ring's height follow cos a; the middle ring swings most
                            // (±0.5 × 7.2 = ±3.6), the others ±0.2 × their radius.
                            float tilt = ring == 1 ? 0.5f : 0.2f;
                            // The outer ring's z is squeezed to 30%, which turns it into an
                            // ellipse.
                            var p = c + new Vector3(Mathf.Sin(a) * rad, 7 + Mathf.Cos(a) * rad * tilt, Mathf.Cos(a) * rad * (ring == 2 ? 0.3f : 1f));
                            // A yaw of i × 360/28 equals the position angle in degrees, so each
                            // cube's long side points out from the ring's centre.
                            Mats.Prim(PrimitiveType.Cube, root, p, new Vector3(0.25f, 0.25f, 1.4f), brass, 0.6f, false).transform.rotation = Quaternion.Euler(0, i * 360f / 28f, 0);
                        }
                    Mats.Prim(PrimitiveType.Cylinder, root, c + new Vector3(11, 2.5f, 8), new Vector3(0.8f, 3f, 0.8f), new Color(0.6f, 0.45f, 0.25f), 0.2f, false).transform.rotation = Quaternion.Euler(50, -40, 0); // telescope
                    FxParticles.Aura(root, c + Vector3.up * 9f, new Color(0.8f, 0.7f, 1, .8f), 16f, 40f, 0.05f);   // stardust
                    Light(Vector3.up * 7, new Color(0.65f, 0.55f, 1f), 36, 2f);
                    break;
                // Assassin and any other line take this branch.
                default:                    // the souq theme everywhere else
                    for (int i = 0; i < 8; i++)
                    {
                        // Eight stalls stand at 22.5°, 67.5° and so on, on a radius-15.5 ring.
                        float ang = (i + 0.5f) * 45f;
                        var pos = c + Quaternion.Euler(0, ang, 0) * Vector3.forward * 15.5f;
                        // The yaw is the stall's bearing from the centre plus 180°, and i % 3
                        // passes 0, 1, 2 in turn across the eight.
                        RealmArt.Prop("Stall", root, pos, ang + 180f, 1f, i % 3);
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        // Four lanterns stand on the diagonals (45°, 135°, 225°, 315°) at radius
                        // 10.
                        var pos = c + Quaternion.Euler(0, i * 90 + 45, 0) * Vector3.forward * 10f;
                        // Particles are added only when the lantern prop exists, but the light
                        // below is placed either way.
                        if (RealmArt.Prop("Lantern", root, pos) != null)
                            FxParticles.Lantern(pos + Vector3.up * 3.05f, root);
                        // pos - c turns the world position back into the centre offset that Light
                        // expects.
                        Light(pos - c + Vector3.up * 3f, new Color(0.75f, 0.45f, 1f), 9f, 1.6f);
                    }
                    Light(Vector3.up * 8, new Color(0.5f, 0.35f, 0.7f), 30, 0.9f);
                    break;
            }

            // The way out (DungeonDoor).
            DungeonDoor.Create(root, c + new Vector3(0, 0, -15f),
                "Leave the dungeon", "Castle of KLD", "Back to the Keep",
                Regions.CastleCenter + new Vector3(-16, 0, 11), "castle");
            // The exit door at z = -15 leads back to the castle, and this flat disc half a unit
            // south of it marks its spot on the floor.
            Mats.Prim(PrimitiveType.Cylinder, root, c + new Vector3(0, 0.05f, -15.5f), new Vector3(2.4f, 0.05f, 2.4f), new Color(.5f, .4f, 0.9f), 2f, false);
        }

        /// <summary>
        /// Lives for the whole run and is written only by Enter; boss kills do not clear it, so a
        /// dead boss is replaced the next time Enter finds its health dead.
        /// </summary>
        static readonly Dictionary<string, Enemy> bosses = new Dictionary<string, Enemy>();
    }
}
