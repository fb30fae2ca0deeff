/*
 * Turns metal bars, and for weapons a log, into gear at the anvil, and builds the crafting
 * stations that players interact with. Smithing.Cost derives a material list from a recipe and a
 * gear slot. CanForge checks level, shield use, materials and bag space against that list. Forge
 * then consumes the same list, rolls a rarity from how far the Smithing level exceeds the
 * recipe's, adds the item to the bag and grants experience. Workstation.Create assembles a
 * station's visuals from an art prop or from primitives, and each enabled station registers itself
 * in Interactables.All so that interacting opens its HUD panel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>Smithing — the anvil forges bars into weapons and armour.</summary>
    public static class Smithing
    {
        /// <summary>How many "pieces" a slot costs.</summary>
        public static int Pieces(GearSlot s) => s switch
        {
            GearSlot.Head => 2,
            GearSlot.Weapon => 2,
            GearSlot.Offhand => 3,
            GearSlot.Body => 4,
            _ => 3,
        };

        /// <summary>
        /// One row of the forging table; Cost turns it into per-slot materials, and tier is passed
        /// straight to Combat.Create when the piece is made.
        /// </summary>
        public class Recipe
        {
            public int tier;        // item tier
            public int level;       // Smithing level required
            public int barCount;    // metal bar per piece of the item
            public string bar;      // e.g. "ironbar"
            /// <summary>
            /// When set, Cost charges Pieces(slot) of this bar on top of the primary bar, without
            /// multiplying by barCount.
            /// </summary>
            public string bar2;     // optional second metal (alloys)
            /// <summary>
            /// Charged only for the weapon slot, one log whatever the tier.
            /// </summary>
            public string log;      // 1 per weapon
        }

        /// <summary>From bronze to cobalt.</summary>
        public static readonly Recipe[] Recipes =
        {
            new Recipe { tier = 0, level = 1, bar = "bronzebar", barCount = 1, log = "ghaf" },
            new Recipe { tier = 1, level = 15, bar = "ironbar", barCount = 1, log = "ghaf" },
            new Recipe { tier = 2, level = 25, bar = "ironbar", barCount = 2, log = "mangrove" },
            new Recipe { tier = 5, level = 40, bar = "goldbar", barCount = 1, log = "mangrove" },
            new Recipe { tier = 6, level = 60, bar = "cobaltbar", barCount = 1, bar2 = "goldbar", log = "juniper" },
        };

        /// <summary>
        /// Builds the material list that CanForge checks and Forge consumes, so the two work from
        /// the same numbers. The primary bar is Pieces times barCount, the second metal is Pieces
        /// alone, and a weapon adds one log: the tier 2 recipe costs 4 × 2 = 8 iron bars for a body
        /// piece, and 2 × 2 = 4 iron bars plus 1 mangrove for a weapon; the cobalt recipe for a
        /// body piece costs 4 cobalt bars and 4 gold bars.
        /// </summary>
        public static List<(string bar, int n)> Cost(Recipe r, GearSlot s)
        {
            int n = Pieces(s) * r.barCount;
            var c = new List<(string, int)> { (r.bar, n) };
            if (r.bar2 != null) c.Add((r.bar2, Pieces(s)));
            if (s == GearSlot.Weapon) c.Add((r.log, 1));
            return c;
        }

        /// <summary>
        /// Checks in a fixed order and reports only the first failure through why: Smithing level,
        /// then shield use for the offhand slot, then each material in Cost order, then a free bag
        /// slot. why stays null when the method returns true.
        /// </summary>
        public static bool CanForge(Hero hero, Recipe r, GearSlot s, out string why)
        {
            why = null;
            if (Skills.Level(SkillId.Smithing) < r.level) { why = $"Needs Forging {r.level}"; return false; }
            if (s == GearSlot.Offhand && !Combat.HasShield(hero.def.id)) { why = "Your school can't use a shield"; return false; }
            foreach (var (bar, n) in Cost(r, s))
                if (Skills.Count(bar) < n) { why = $"Needs {n} {Skills.Get(bar).name.ToLowerInvariant()}"; return false; }
            // Bag space is checked last because Forge adds exactly one item.
            if (hero.bag.Count >= Hero.BagSize) { why = "Your bag is full"; return false; }
            return true;
        }

        /// <summary>Smith the piece: bars in, a realm item out. Level above the recipe's minimum
        /// gives a small chance of bronze, a tiny chance of silver.</summary>
        public static Item Forge(Hero hero, Recipe r, GearSlot s, Vector3 at)
        {
            // A null hero yields null with no message; a failed CanForge shows its reason as a
            // toast and also yields null.
            if (hero == null) return null;
            if (!CanForge(hero, r, s, out var why)) { RealmGame.Toast(why); return null; }

            int xp = 0;
            // Materials are removed and their per-unit xp summed in one pass; for example 8 bars
            // worth 10 xp each total 80, granted below as 120 after the 1.5 factor and rounding.
            foreach (var (bar, n) in Cost(r, s)) { Skills.Add(bar, -n); xp += Skills.Get(bar).xp * n; }

            // CanForge has already required the level to be at least r.level, so above is zero or
            // more here.
            int above = Skills.Level(SkillId.Smithing) - r.level;
            float roll = Random.value;
            // One roll is checked against two cumulative thresholds: Rare when the roll is below
            // above × 0.004 (capped at 0.06), otherwise Magic when it is below above × 0.012
            // (capped at 0.30). With above = 10 that gives 4% Rare, 8% Magic and 88% Common. At
            // above = 0 both thresholds are 0, and Random.value is never below 0, so the result is
            // Common. Rare reaches its cap 15 levels above the recipe, Magic at 25.
            Rarity rar = roll < Mathf.Clamp(above * 0.004f, 0, 0.06f) ? Rarity.Rare
                       : roll < Mathf.Clamp(above * 0.012f, 0, 0.30f) ? Rarity.Magic
                       : Rarity.Common;
            var item = Combat.Create(r.tier, s, rar, hero.def.id);
            hero.bag.Add(item);
            Skills.GainXp(SkillId.Smithing, Mathf.RoundToInt(xp * 1.5f));
            RealmAudio.Play(Sfx.RexStomp, at, 0.35f, 0.08f);
            FxParticles.Sparkle(at + Vector3.up * 1.1f, new Color(1f, 0.7f, 0.3f), 18);
            RealmHUD.Feed("Forged " + item.name, item.Color, RealmIcons.ForItem(item));
            RealmGame.SaveSoon();
            return item;
        }
    }

    /// <summary>The crafting stations: furnace smelts bars, anvil forges gear, brazier cooks,
    /// loom weaves cloth and jewellery, bowyer's bench fletches.</summary>
    public class Workstation : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Set by Create right after AddComponent; it selects both Prompt and Skill.
        /// </summary>
        public StationKind kind;
        public string Prompt => kind switch
        {
            StationKind.Furnace => "Smelt  ·  furnace",
            StationKind.Anvil => "Forge  ·  anvil",
            StationKind.Brazier => "Kindle  ·  brazier",
            StationKind.Loom => "Craft  ·  loom and jeweller's bench",
            _ => "Fletch  ·  bowyer's bench",
        };
        /// <summary>
        /// The furnace has no case of its own and falls to the default, Smithing, like the anvil.
        /// </summary>
        public SkillId Skill => kind switch
        {
            StationKind.Anvil => SkillId.Smithing,
            StationKind.Brazier => SkillId.Kindling,
            StationKind.Loom => SkillId.Artisanry,
            StationKind.Bowyer => SkillId.Bowcraft,
            _ => SkillId.Smithing,
        };

        public Vector3 Position => transform.position;
        public void Interact() => RealmHUD.OpenStation(this);

        /// <summary>
        /// Registration follows the component's enabled state, so a disabled or destroyed station
        /// drops out of Interactables.All.
        /// </summary>
        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);

        /// <summary>
        /// Builds a station under parent at a world position and yaw. Brazier, bowyer and loom
        /// first try an art prop, and their primitives are built only when no prop came back; the
        /// furnace and anvil branches always use primitives. The Workstation component is added
        /// last and given its kind.
        /// </summary>
        public static Workstation Create(Transform parent, Vector3 pos, float yaw, StationKind kind)
        {
            var go = new GameObject(kind.ToString());
            // Parenting without keeping world position, followed by SetPositionAndRotation, which
            // takes world-space values, so pos and yaw are treated as world space whatever the
            // parent's transform.
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0));
            var t = go.transform;
            string asset = kind == StationKind.Brazier ? "STrainBrazier"
                : kind == StationKind.Bowyer ? "STrainBowyer" : kind == StationKind.Loom ? "STrainLoom" : null;
            // True only when this kind has a prop name and RealmArt.Prop returned an object; the
            // branches below read it to decide whether to build their primitive fallback.
            bool gotAsset = asset != null && RealmArt.Prop(asset, t, t.position, yaw, 1f) != null;

            if (kind == StationKind.Furnace)
            {
                var wood = new Color(0.62f, 0.40f, 0.28f);
                Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0, 0.9f, 0), new Vector3(1.8f, 0.9f, 1.8f), wood);
                Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0, 2.3f, 0), new Vector3(0.7f, 0.6f, 0.7f), wood * 0.85f, 0, false);
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 0.7f, 0.82f), new Vector3(0.7f, 0.6f, 0.2f),
                    new Color(1f, 0.5f, 0.15f), 3f, false); // glowing furnace mouth
                // The fire effect sits 0.6 in front of the station, toward the glowing mouth, and
                // is parented to parent rather than to the station.
                FxParticles.Campfire(t.position + t.forward * 0.6f + Vector3.up * 0.4f, parent);
                var glow = new GameObject("Furnace Glow").AddComponent<Light>();
                glow.transform.SetParent(t, false);
                glow.transform.localPosition = new Vector3(0, 1f, 1.2f);
                glow.color = new Color(1f, 0.5f, 0.2f);
                glow.range = 9;
                glow.intensity = 2.4f;
                // Flicker goes on the light's object; the brazier's light below gets the same
                // treatment.
                glow.gameObject.AddComponent<Flicker>();
            }
            else if (kind == StationKind.Brazier)
            {
                var iron = new Color(0.72f, 0.55f, 0.25f);
                if (!gotAsset)
                {
                    Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0, 0.45f, 0), new Vector3(0.35f, 0.45f, 0.35f), iron * 0.8f);
                    Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0, 0.95f, 0), new Vector3(1.3f, 0.12f, 1.3f), iron, 0, false);
                    Mats.Prim(PrimitiveType.Sphere, t, new Vector3(0, 1f, 0), new Vector3(0.9f, 0.25f, 0.9f), new Color(1f, 0.45f, 0.12f), 2.5f, false);
                }
                // The fire sits higher over the art prop (1.4) than over the primitive bowl
                // (1.05).
                FxParticles.Campfire(t.position + Vector3.up * (gotAsset ? 1.4f : 1.05f), parent);
                var glow = new GameObject("Brazier Glow").AddComponent<Light>();
                glow.transform.SetParent(t, false);
                glow.transform.localPosition = new Vector3(0, 1.6f, 0);
                glow.color = new Color(1f, 0.55f, 0.25f);
                glow.range = 8;
                glow.intensity = 2;
                glow.gameObject.AddComponent<Flicker>();
            }
            else if (kind == StationKind.Loom)
            {
                var wood = new Color(0.42f, 0.29f, 0.18f);
                // With the loom prop in place, the jeweller's bench is a second prop set 2.2 units
                // to the station's right.
                if (gotAsset) RealmArt.Prop("STrainJeweller", t, t.position + t.right * 2.2f, yaw, 1f);
                else
                {
                    // the loom — two uprights with a frame; off to one side the jeweller's bench
                    foreach (var x in new[] { -0.9f, 0.9f })
                        Mats.Prim(PrimitiveType.Cube, t, new Vector3(x, 0.8f, 0), new Vector3(0.12f, 1.6f, 0.12f), wood, 0, x < 0);
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 1.55f, 0), new Vector3(2.0f, 0.1f, 0.12f), wood, 0, false);
                    // Six bands 0.15 apart starting at height 0.55, their colour cycling through
                    // three choices by k % 3.
                    for (int k = 0; k < 6; k++) // a hint of hung cloth — the warp threads, banded in colour
                        Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 0.55f + k * 0.15f, 0), new Vector3(1.7f, 0.14f, 0.03f),
                            k % 3 == 0 ? new Color(0.7f, 0.12f, 0.1f) : k % 3 == 1 ? new Color(0.10f, 0.08f, 0.07f) : new Color(0.92f, 0.88f, 0.8f), 0, false);
                    // the jeweller's bench — a slab with a little spark picking up the light
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(1.8f, 0.45f, 0.2f), new Vector3(0.9f, 0.9f, 0.6f), wood * 1.1f);
                    Mats.Prim(PrimitiveType.Sphere, t, new Vector3(1.8f, 0.95f, 0.2f), Vector3.one * 0.12f, new Color(1f, 0.97f, 0.9f), 1.2f, false);
                }
            }
            else if (kind == StationKind.Bowyer && !gotAsset)
            {
                // Reached only when the bowyer got no prop; with its prop, no branch here adds
                // anything.
                var wood = new Color(0.50f, 0.36f, 0.22f);
                // a simple bench + a mounted bow — fletching
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 0.45f, 0), new Vector3(2.0f, 0.9f, 0.8f), wood);
                // The capsule is tipped 80 degrees around z so it lies almost flat as the mounted
                // bow.
                Mats.Prim(PrimitiveType.Capsule, t, new Vector3(0, 1.1f, -0.1f), new Vector3(0.06f, 0.75f, 0.06f), wood * 0.7f, 0, false).transform.localRotation = Quaternion.Euler(0, 0, 80);
                for (int a = 0; a < 5; a++) // a row of arrows
                    Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(-0.6f + a * 0.08f, 1.0f, 0.2f), new Vector3(0.025f, 0.4f, 0.025f), new Color(0.7f, 0.6f, 0.45f), 0, false);
            }
            else if (kind != StationKind.Bowyer)
            {
                // anvil on a wooden stump
                var stone = new Color(0.30f, 0.30f, 0.33f);
                // This last branch serves the anvil and any kind not matched above; it excludes
                // the bowyer, so a bowyer that got its prop gets no anvil.
                Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0, 0.35f, 0), new Vector3(0.9f, 0.35f, 0.9f), new Color(0.42f, 0.30f, 0.2f)); // wooden stump
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 0.85f, 0), new Vector3(0.5f, 0.3f, 0.4f), stone, 0, false);
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 1.05f, 0), new Vector3(1.3f, 0.18f, 0.5f), stone * 1.2f, 0, false);
                Mats.Prim(PrimitiveType.Capsule, t, new Vector3(0.75f, 1.05f, 0), new Vector3(0.18f, 0.25f, 0.18f), stone * 1.2f, 0, false).transform.localRotation = Quaternion.Euler(0, 0, 90);
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(-0.3f, 1.2f, 0.1f), new Vector3(0.12f, 0.12f, 0.5f), new Color(0.45f, 0.30f, 0.2f), 0, false);
            }
            // The component is added after the visuals, so OnEnable registers the station before
            // kind is assigned on the next line.
            var ws = go.AddComponent<Workstation>();
            ws.kind = kind;
            return ws;
        }
    }
}
