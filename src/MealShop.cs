/*
 * Builds the food shops that sit in each city and lets the player order at them. BuildAll walks a
 * fixed table of city centres and offsets and calls Place for each shop. Place asks FindSpot for
 * flat ground that is free of colliders and other interactables, turns the shop toward the city
 * centre and hands it to Build. Build assembles a collider, either a prop kit or primitive walls,
 * a sign, street props and a light. Each enabled shop registers itself in All and
 * Interactables.All, so later searches keep their distance from shops built earlier.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // A little street-food room or coffee house, made to fit in between walls.
    public class MealShop : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Build and StreetLife test for the exact strings "cafeteria", "baqala" and "coffee". Any
        /// other value takes the non-cafeteria paths: green canopy colours, no baqala props and
        /// food-coloured lights.
        /// </summary>
        public string kind;          // cafeteria | baqala | coffee
        public string displayName;
        public string Prompt { get { return "Order  ·  " + displayName; } }
        /// <summary>
        /// The point 3.6 units in front of the shop. FindSpot measures its 11-unit spacing from
        /// this point, as it does for every other interactable.
        /// </summary>
        public Vector3 Position { get { return transform.position + transform.forward * 3.6f; } }
        /// <summary>
        /// OnEnable fills this shared list and OnDisable empties it, so it holds only shops that
        /// are currently enabled.
        /// </summary>
        public static readonly List<MealShop> All = new List<MealShop>();

        // Each city gets several cafeterias in different corners, and baqalas in between.
        static readonly (string region, System.Func<Vector3> center, Vector2[] cafeterias, Vector2[] baqalas)[] Cities =
        {
            ("Castle of KLD", () => Regions.CastleCenter, new[] { new Vector2(-52, -46), new Vector2(54, 40) }, new[] { new Vector2(46, -52) }),
            ("the Corniche", () => Regions.CornicheCenter, new[] { new Vector2(-96, -34), new Vector2(26, -84) }, new[] { new Vector2(-10, -40) }),
            ("Al Ain", () => Regions.AlAinCenter, new[] { new Vector2(-76, -46), new Vector2(78, -52) }, new[] { new Vector2(-24, 58) }),
            ("Family Park", () => Regions.ParkCenter, new[] { new Vector2(-42, -66), new Vector2(66, -46) }, new[] { new Vector2(28, -70) }),
            ("the Tourist Club", () => Regions.TouristClubCenter, new[] { new Vector2(-52, -52), new Vector2(54, 50) }, new[] { new Vector2(50, -50) }),
        };
        /// <summary>
        /// BuildAll cycles through these names with one index that runs across all cities. Five
        /// cities with one baqala each use the first five names, and the sixth is reached only if
        /// another baqala is added.
        /// </summary>
        static readonly string[] BaqalaNames =
        { "Al Noor Baqala", "Al Barakah Grocery", "Al Wafa Baqala", "Al Safa Grocery", "Al Rahma Baqala", "Bin Saif Grocery" };

        /// <summary>
        /// Hands this shop to the HUD's meal screen; what is offered there is decided by RealmHUD.
        /// </summary>
        public void Interact() { RealmHUD.OpenMeals(this); }

        /// <summary>
        /// When AddComponent runs on an active object, OnEnable fires at once. That puts a new shop
        /// in Interactables.All before the next Place searches for room.
        /// </summary>
        void OnEnable() { All.Add(this); Interactables.All.Add(this); }
        /// <summary>
        /// Deactivated or destroyed shops leave both lists, so spacing checks and interaction stop
        /// seeing them.
        /// </summary>
        void OnDisable() { All.Remove(this); Interactables.All.Remove(this); }

        public static void BuildAll(Transform world)
        {
            var root = new GameObject("Cafeterias and baqalas").transform;
            root.SetParent(world, false);
            // Brings colliders moved earlier in the frame up to date before the first CheckBox
            // runs.
            Physics.SyncTransforms();
            int baqalaIndex = 0;
            foreach (var c in Cities)
            {
                // Each centre is a delegate, so the Regions value is read at the moment BuildAll
                // runs.
                var center = c.center();
                // Every cafeteria gets the same display name, and Build writes the same fixed
                // English sign text for each one.
                foreach (var off in c.cafeterias)
                    Place(root, "cafeteria", "Rashid Ali Cafeteria", center, off);
                foreach (var off in c.baqalas)
                    Place(root, "baqala", BaqalaNames[baqalaIndex++ % BaqalaNames.Length], center, off);
            }
        }

        // Find a flat, free piece of ground near the wanted spot and build there.
        public static void Place(Transform root, string kind, string name, Vector3 center, Vector2 offset)
        {
            // The offset is (x, z) on the ground. A centre of (100, 0, 200) with offset (-52, -46)
            // asks for (48, 0, 154).
            var want = center + new Vector3(offset.x, 0, offset.y);
            Vector3 at;
            bool found = FindSpot(want, center, out at);
            if (!found)
            {
                // A failed search logs a warning and places nothing in the shop's stead.
                Debug.LogWarning(string.Format("[Realm] no room for {0} near {1}", name, want));
                return;
            }
            // The height is dropped so the yaw comes only from the horizontal direction, turning
            // the shop's forward toward the city centre. Within 1 unit of the centre the direction
            // is too short to trust, so yaw stays at 0.
            var face = center - at; face.y = 0;
            float yaw = face.sqrMagnitude > 1f ? Quaternion.LookRotation(face).eulerAngles.y : 0f;
            Build(root, kind, name, at, yaw);
            // Makes the new shop's BoxCollider visible to the CheckBox of the next Place call.
            Physics.SyncTransforms();
        }

        /// <summary>
        /// Searches in rings. Ring 0 tests the wanted spot itself, and rings 1 to 10 test ten
        /// points each at radius ring × 7, so at most 101 candidates out to 70 units. Adding ring ×
        /// 0.37 radians staggers each ring, so ring 2, i = 0 sits at 0.74 rad and radius 14. The
        /// first candidate to pass every test wins.
        /// </summary>
        static bool FindSpot(Vector3 want, Vector3 center, out Vector3 at)
        {
            for (int ring = 0; ring <= 10; ring++)
            {
                for (int i = 0; i < (ring == 0 ? 1 : 10); i++)
                {
                    float a = i * Mathf.PI * 2f / 10f + ring * 0.37f;
                    var candidate = want + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * ring * 7f;
                    // Keeps every candidate inside a square reaching 140 units from the centre on
                    // x and z.
                    if (Mathf.Abs(candidate.x - center.x) > 140f || Mathf.Abs(candidate.z - center.z) > 140f) continue;
                    float g0 = DuneTerrain.Height(candidate);
                    float lo = g0, hi = g0;
                    // Samples four corners at ±4 and one point 7 along world +z. These offsets do
                    // not turn with the shop.
                    foreach (var off in new[] { new Vector2(4, 4), new Vector2(-4, 4), new Vector2(4, -4), new Vector2(-4, -4), new Vector2(0, 7) })
                    {
                        float h = DuneTerrain.Height(candidate.x + off.x, candidate.z + off.y);
                        lo = Mathf.Min(lo, h); hi = Mathf.Max(hi, h);
                    }
                    if (hi - lo > 0.9f) continue;     // a step here: a wall half-buried, roof floating
                    // The ground height at the candidate becomes the build height. The box test
                    // that follows is axis-aligned, covers every layer and ignores triggers. Its
                    // centre is 2.4 up and half-height 1.9, so it spans 0.5 to 4.3 above the
                    // ground and 10 by 13 units across.
                    candidate.y = g0;
                    // A box here would overlap whatever stands on the spot, and a building planted
                    // inside a gate or a palm leaves the bench on top of its roof.
                    if (Physics.CheckBox(candidate + new Vector3(0, 2.4f, 1f), new Vector3(5f, 1.9f, 6.5f),
                                         Quaternion.identity, ~0, QueryTriggerInteraction.Ignore)) continue;
                    // 121 is 11 squared, so any interactable whose Position lies within 11 units
                    // rules the candidate out.
                    bool blocked = false;
                    foreach (var it in Interactables.All)
                    {
                        // The cast goes through Unity's overloaded equality, which treats
                        // destroyed components as null. Implementations that are not
                        // UnityEngine.Object cast to null and are skipped.
                        if (it == null || (it as Object) == null) continue;   // destroyed, or nothing at all
                        if ((it.Position - candidate).sqrMagnitude < 121f) { blocked = true; break; }
                    }
                    if (blocked) continue;
                    at = candidate;
                    return true;
                }
            }
            // The out value has to be assigned; Place ignores it when false is returned.
            at = want;
            return false;                 // no flat room for it: leave the spot empty
        }

        /// <summary>
        /// The shop's local +z is its front. The default collider matches the primitive building
        /// and is refitted when a prop kit is used.
        /// </summary>
        static void Build(Transform parent, string kind, string name, Vector3 pos, float yaw)
        {
            bool cafeteria = kind == "cafeteria";
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0));
            var t = go.transform;

            var shop = go.AddComponent<MealShop>();
            shop.kind = kind; shop.displayName = name;
            var bc = go.AddComponent<BoxCollider>();
            bc.center = new Vector3(0, 1.9f, -0.6f);
            bc.size = new Vector3(7.4f, 3.8f, 5.2f);

            string cardName = cafeteria ? "TCafeteria" : "TBaqala";
            // These defaults match the primitive building: window face at z 2.02 and roof at 3.8.
            float doorZ = 2.02f, roofTop = 3.8f;
            GameObject kit = RealmArt.HasProp(cardName) ? RealmArt.Prop(cardName, t, pos, yaw - 90f, 1f, 0) : null;
            if (kit != null)
            {
                kit.transform.SetParent(t, true);
                // The values are reset to low floors so the maximum over the kit's renderer bounds
                // replaces them.
                doorZ = -9f; roofTop = 0f;
                foreach (var r in kit.GetComponentsInChildren<Renderer>())
                {
                    var b = r.bounds;
                    // The bits of i pick each of the eight box corners: bit 0 chooses x, bit 1
                    // chooses y and bit 2 chooses z. For example, i = 5 gives max x, min y, max z.
                    // Moved into shop space, these give the front-most z and the highest y of the
                    // world-space bounds.
                    for (int i = 0; i < 8; i++)
                    {
                        Vector3 p = t.InverseTransformPoint(new Vector3(
                            (i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z));
                        doorZ = Mathf.Max(doorZ, p.z);
                        roofTop = Mathf.Max(roofTop, p.y);
                    }
                }
                // The refitted collider rises from the ground to roofTop. In z it spans doorZ −
                // 5.1 to doorZ − 0.1.
                bc.center = new Vector3(0f, roofTop / 2f, doorZ - 2.6f);
                bc.size = new Vector3(7.2f, roofTop, 5f);
            }
            else
            {
            // The wall block is centred at z −0.6 with depth 5.2, so its front face is at 2.0. The
            // window and hatch at 2.02 sit just proud of it.
            var wall = cafeteria ? new Color(0.93f, 0.9f, 0.84f) : new Color(0.9f, 0.87f, 0.8f);
            Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, 1.9f, -0.6f), new Vector3(7.4f, 3.8f, 5.2f), wall);
            // Counter window with a pass-through hatch
            Mats.Prim(PrimitiveType.Cube, t, new Vector3(-1.2f, 1.35f, 2.02f), new Vector3(4.2f, 2.3f, 0.06f),
                      new Color(0.55f, 0.72f, 0.78f), glow: 0.35f);
            Mats.Prim(PrimitiveType.Cube, t, new Vector3(2.2f, 1.15f, 2.02f), new Vector3(1.3f, 2.3f, 0.06f), new Color(0.35f, 0.45f, 0.5f), glow: 0.2f);
            // Counter
            Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, 0.05f, 2.4f), new Vector3(7.6f, 0.1f, 0.9f), new Color(0.62f, 0.6f, 0.56f));
            // Framed sign above the window, with the kind's colour band
            Mats.Prim(PrimitiveType.Cube, t, new Vector3(-1.2f, 2.75f, 2.45f), new Vector3(4.6f, 0.08f, 1f),
                      cafeteria ? new Color(0.75f, 0.12f, 0.12f) : new Color(0.1f, 0.45f, 0.22f));
            }
            // Canopy
            var awning = cafeteria ? new Color(1f, 0.82f, 0.12f) :
                         kind == "coffee" ? new Color(0.32f, 0.2f, 0.12f) : new Color(0.06f, 0.55f, 0.25f);
            // Trim colours both lines of sign text.
            var trim = cafeteria ? new Color(0.8f, 0.05f, 0.06f) :
                       kind == "coffee" ? new Color(1f, 0.82f, 0.4f) : Color.white;
            // With a kit, the sign hangs 0.75 below the measured top. Otherwise it sits at 4.35,
            // above the 3.8 roof.
            float signY = kit != null ? roofTop - 0.75f : 4.35f;
            float front = doorZ + 0.12f;
            Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, signY, front), new Vector3(7.2f, 1.2f, 0.2f), awning, glow: 0.55f);
            // A darker backing board sits 0.12 behind the awning face and is slightly larger, so
            // it shows as a frame.
            Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, signY, front - 0.12f), new Vector3(7.4f, 1.35f, 0.08f),
                      new Color(0.2f, 0.2f, 0.22f));
            // The awning's front face is at front + 0.1, so text at front + 0.11 sits just in
            // front of it. The English line is 0.2 above signY and the second line is 0.27 below.
            Label(t, cafeteria ? "RASHID ALI CAFETERIA" : name.ToUpperInvariant(), new Vector3(0f, signY + 0.2f, front + 0.11f), 0.16f, trim);
            // Passing a font makes Label shape this text instead of using it as written.
            Label(t, cafeteria ? "كافتيريا راشد علي" : kind == "coffee" ? "بيت القهوة" : "بقالة",
                  new Vector3(0f, signY - 0.27f, front + 0.11f), 0.15f, trim, UIKit.ArabicFont);
            // Tables stand 1.6 ahead of the door line.
            float counterZ = doorZ + 1.6f;
            if (cafeteria)
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, signY - 0.78f, front), new Vector3(7.2f, 0.28f, 0.2f),
                          new Color(0.85f, 0.08f, 0.08f), glow: 0.6f);

            // Street life: food displays by the front, and a string of lights
            StreetLife(t, kind, doorZ, signY);
            // A table and chairs: a memorable corner in every city.
            var clothC = new Color(0.95f, 0.95f, 0.95f);
            // Two tables stand at x −2.4 and 1.6. Each has seats at z ±0.75 and seat backs at
            // ±0.96, since 0.75 × 1.28 = 0.96.
            if (cafeteria)
            {
                for (int s = 0; s < 2; s++)
                {
                    float sx = -2.4f + s * 4.0f;
                    Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(sx, 0.38f, counterZ), new Vector3(0.9f, 0.02f, 0.9f), clothC);
                    Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(sx, 0.19f, counterZ), new Vector3(0.08f, 0.19f, 0.08f), clothC);
                    foreach (float sz in new[] { -0.75f, 0.75f })
                    {
                        Mats.Prim(PrimitiveType.Cube, t, new Vector3(sx, 0.22f, counterZ + sz), new Vector3(0.45f, 0.05f, 0.42f), clothC);
                        Mats.Prim(PrimitiveType.Cube, t, new Vector3(sx, 0.45f, counterZ + sz * 1.28f), new Vector3(0.45f, 0.45f, 0.05f), clothC);
                    }
                }
            }
            else
            {
                // A drinks fridge by the door, and crates of drinks on the other side.
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(3.1f, 1.0f, 2.6f), new Vector3(0.9f, 2.0f, 0.7f),
                          new Color(0.85f, 0.1f, 0.1f));
                // The fridge is centred at z 2.6 with depth 0.7, so its front is at 2.95 and this
                // glass panel sits 0.01 ahead of it.
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(3.1f, 1.05f, 2.96f), new Vector3(0.75f, 1.7f, 0.02f),
                          new Color(0.6f, 0.85f, 0.95f), glow: 0.6f);              // fridge door
                // Three crates stack 0.42 apart in height, each nudged 0.05 along x.
                for (int k = 0; k < 3; k++)
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(-3.0f + k * 0.05f, 0.22f + k * 0.42f, 2.7f),
                              new Vector3(0.75f, 0.4f, 0.55f), new Color(0.35f, 0.6f, 0.9f), glow: 0.15f);  // drinks
            }
            // A delivery scooter waiting outside
            if (RealmArt.HasProp("TDeliveryScooter") && !cafeteria)
            {
                // The scooter's local spot is turned into a world point, just as the kit is given
                // the world position pos.
                var cross = t.TransformPoint(new Vector3(-4.6f, 0f, 3.0f));
                RealmArt.Prop("TDeliveryScooter", t, cross, yaw, 1f, -1);
            }

            // A point light 2.6 up and 1.4 ahead of the door, with no shadows, lights the
            // frontage.
            var l = new GameObject("Shop light").AddComponent<Light>();
            l.transform.SetParent(t, false);
            l.transform.localPosition = new Vector3(0f, 2.6f, doorZ + 1.4f);
            l.type = LightType.Point; l.range = 13f; l.intensity = 2.2f;
            l.color = cafeteria ? new Color(1f, 0.95f, 0.85f) : new Color(0.85f, 1f, 0.9f);
            l.shadows = LightShadows.None;
        }

        /// <summary>
        /// The front parameter receives doorZ, so every prop here follows the kit's measured front
        /// or the default 2.02.
        /// </summary>
        static void StreetLife(Transform t, string kind, float front, float signY)
        {
            float f = front + 0.06f;
            var food = new[] { new Color(1f, 0.55f, 0.15f), new Color(0.95f, 0.2f, 0.15f), new Color(0.35f, 0.8f, 0.3f),
                               new Color(1f, 0.85f, 0.3f), new Color(0.9f, 0.4f, 0.65f) };
            if (kind == "cafeteria")
            {
                // Lit menu boards below the sign
                for (int i = 0; i < 5; i++)
                {
                    // Five boards run from x −2.6 to 2.6 in 1.3 steps. The coloured panel sits
                    // 0.03 ahead of its white frame.
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(-2.6f + i * 1.3f, signY - 1.35f, f), new Vector3(1.15f, 0.62f, 0.05f),
                              Color.white, glow: 0.5f);
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(-2.6f + i * 1.3f, signY - 1.35f, f + 0.03f), new Vector3(1f, 0.5f, 0.03f),
                              food[i], glow: 0.9f);
                }
                // A pile of fruit on a tray
                for (int row = 0; row < 3; row++)
                    for (int k = 0; k < 4 - row; k++)
                        Mats.Prim(PrimitiveType.Sphere, t, new Vector3(-2.9f + k * 0.26f + row * 0.13f, 1.12f + row * 0.2f, f + 0.25f),
                                  Vector3.one * 0.24f, food[(k + row) % 3], glow: 0.15f);
                // The tray sits under a pyramid of 4, 3 and 2 spheres, 9 in all. Each row is
                // shifted half a spacing (0.13) and raised 0.2, and colours cycle through the
                // first three food entries.
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(-2.5f, 0.95f, f + 0.25f), new Vector3(1.3f, 0.1f, 0.45f),
                          new Color(0.85f, 0.85f, 0.88f));
                // Juice cups
                for (int k = 0; k < 4; k++)
                    Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(1.6f + k * 0.32f, 1.25f, f + 0.25f), new Vector3(0.24f, 0.28f, 0.24f),
                              food[(k + 1) % 5], glow: 0.45f);
            }
            else if (kind == "baqala")
            {
                // Banners either side of the front
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(-3.4f, 2.2f, f + 0.05f), new Vector3(0.7f, 1.8f, 0.04f),
                          new Color(0.9f, 0.15f, 0.15f), glow: 0.5f);
                // The blue banner mirrors the red one on the opposite side of the front.
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(3.4f, 2.2f, f + 0.05f), new Vector3(0.7f, 1.8f, 0.04f),
                          new Color(0.15f, 0.4f, 0.9f), glow: 0.5f);
                // Ice chest
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(-1.6f, 0.45f, f + 0.7f), new Vector3(1.4f, 0.9f, 0.75f), Color.white);
                // A lighter lid sits on top of the chest, whose top is at 0.9.
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(-1.6f, 0.92f, f + 0.7f), new Vector3(1.3f, 0.05f, 0.65f),
                          new Color(0.55f, 0.85f, 1f), glow: 0.4f);
                // Cans stacked outside
                for (int g = 0; g < 6; g++)
                    Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(2.4f + g % 3 * 0.22f, 0.3f + g / 3 * 0.4f, f + 0.9f),
                              new Vector3(0.14f, 0.16f, 0.14f), food[g % 5], glow: 0.3f);
            }
            // Chips of colour strung below the sign
            for (int i = 0; i < 14; i++)
            {
                // Fourteen lights run from x −3.6 to 3.55. The sine of i/13 × π is zero at both
                // ends and peaks mid-string, so the string sags by up to 0.18.
                float x = -3.6f + i * 0.55f;
                Mats.Prim(PrimitiveType.Sphere, t, new Vector3(x, signY - 0.68f - Mathf.Sin(i / 13f * Mathf.PI) * 0.18f, f + 0.15f),
                          Vector3.one * 0.11f, kind == "coffee" ? new Color(1f, 0.8f, 0.4f) : food[i % 5], glow: 2.2f);
            }
        }

        /// <summary>
        /// Each text object is a child of the shop with a fixed font size of 64. The visible size
        /// comes from characterSize, so a size of 0.16 gives 0.0256.
        /// </summary>
        static void Label(Transform parent, string text, Vector3 local, float size, Color c, Font font = null)
        {
            var t = new GameObject("Sign text");
            t.transform.SetParent(parent, false);
            t.transform.localPosition = local;
            t.transform.localRotation = Quaternion.Euler(0, 180, 0);  // read from the street
            var tm = t.AddComponent<TextMesh>();
            // Without a font, the built-in legacy font is used and the text is shown as given.
            // With a font, the text is first shaped and put in visual order by ArabicText.
            var f = font != null ? font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            tm.font = f;
            tm.text = font != null ? ArabicText.Visual(ArabicText.Shape(text)) : text;
            tm.fontSize = 64; tm.characterSize = size * 0.16f;
            tm.anchor = TextAnchor.MiddleCenter; tm.alignment = TextAlignment.Center;
            tm.fontStyle = FontStyle.Bold; tm.color = c;
            // One material per font is shared by all signs through the SignMaterial cache.
            t.GetComponent<MeshRenderer>().sharedMaterial = SignMaterial(f);
        }

        // Glyph atlases resize in the background: default TextMesh geometry is fixed, and when the
        // atlas changes those quads draw as white bars for a while. Signs render the font dynamically
        // and never rebuild.
        static readonly Dictionary<Font, Material> signMats = new Dictionary<Font, Material>();
        /// <summary>
        /// Returns the cached material unless it is missing or destroyed, in which case a new one
        /// is made. If the RealmSignText shader is not found in Resources, the font's own material
        /// is used instead. A new material copies the font texture at the moment it is created.
        /// </summary>
        static Material SignMaterial(Font f)
        {
            Material m;
            if (signMats.TryGetValue(f, out m) && m != null) return m;
            var sh = Resources.Load<Shader>("RealmSignText");
            m = sh != null ? new Material(sh) { mainTexture = f.material.mainTexture } : f.material;
            // The assignment stores the material for the font and also returns it.
            return signMats[f] = m;
        }
    }
}
