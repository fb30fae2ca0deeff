/*
 * Builds the scenery for the player house and for the Castle corner that leads to it, from Unity
 * primitives, Mats materials and NPC and prop helpers. BuildCastleCorner places two shop NPCs, a
 * log pile and a marble arch that carries a HousePortal component. Build makes the lasting "House"
 * root with its garden, exit door and ledger, then calls Refresh. Refresh throws away and rebuilds
 * only the "Room" child from House state: floor style, wall style, spots and what is built on
 * them. Refresh does nothing until Build has set root, so Build has to run first.
 */
using UnityEngine;

namespace Realm
{
    public static class HouseBuilder
    {
        /// <summary>
        /// root is set by Build and holds the parts that never change; room is a child of root that
        /// every Refresh replaces.
        /// </summary>
        static Transform root, room;
        static readonly Color Gold = new Color(0.86f, 0.68f, 0.3f);

        /// <summary>At the corner building in the Castle: the furniture shop,
        /// the sawmill, and the portal that takes players home to their house.</summary>
        public static void BuildCastleCorner(Transform parent)
        {
            // Both NPCs, the arch and its light are placed relative to this point, offset (21, 0,
            // -22) from the Castle centre, and all of them face 270 degrees.
            var c = Regions.CastleCenter + new Vector3(21f, 0, -22f);

            TownNpc.Spawn(parent, "TownCleric", c, 270f,
                "Mariam", "Estate agent  ·  plots, marble and gold leaf", NpcRole.EstateAgent);
            TownNpc.Spawn(parent, "TownMonk", c + new Vector3(0, 0, -6f), 270f,
                "Yusuf", "Sawmill  ·  planks from your logs, nails", NpcRole.Sawmill);

            // Log pile for the sawmill
            Mats.Prim(PrimitiveType.Cube, parent, c + new Vector3(2.2f, 0.5f, -6f),
                new Vector3(1.6f, 1f, 1f), new Color(0.45f, 0.3f, 0.18f));

            // Home portal — an arch with a doorway
            var portal = new GameObject("My House Portal").transform;
            // Because position is set in world space next, the arch lands at c + (0, 0, 5)
            // whatever the parent's transform is.
            portal.SetParent(parent, false);
            portal.position = c + new Vector3(0f, 0f, 5f);
            portal.rotation = Quaternion.Euler(0, 270f, 0);

            var marble = new Color(0.9f, 0.82f, 0.66f);
            // A Unity cylinder is 2 units tall, so a y-scale of 1.5 centred at 1.5 gives pillars
            // from 0 to 3 high. That meets the ring at y 3, whose radius of 1.4 matches the
            // pillars' x of ±1.4.
            foreach (float x in new[] { -1.4f, 1.4f })
                Mats.Prim(PrimitiveType.Cylinder, portal, new Vector3(x, 1.5f, 0f),
                    new Vector3(0.45f, 1.5f, 0.45f), marble);
            var lintel = new GameObject("Ring");
            lintel.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(1.4f, 0.12f, 48, 12);
            lintel.AddComponent<MeshRenderer>().sharedMaterial = Mats.Solid(Gold, 0.8f);
            lintel.transform.SetParent(portal, false);
            lintel.transform.localPosition = new Vector3(0f, 3f, 0f);
            lintel.transform.localRotation = Quaternion.Euler(90f, 0, 0);
            // The flat cylinder, turned 90 degrees about X, becomes an upright 2.4 by 2.6 disc
            // centred at 1.6 high that fills the doorway between the pillars.
            Mats.Prim(PrimitiveType.Cylinder, portal, new Vector3(0f, 1.6f, 0f),
                new Vector3(2.4f, 0.02f, 2.6f), new Color(1f, 0.85f, 0.5f), 1.4f, false)
                .transform.localRotation = Quaternion.Euler(90f, 0, 0);

            portal.gameObject.AddComponent<HousePortal>();
            var l = new GameObject("Portal Light").AddComponent<Light>();
            l.transform.SetParent(portal, false);
            // Local z of 0.5 puts the light half a unit along the arch's own forward axis.
            l.transform.localPosition = new Vector3(0f, 2f, .5f);
            l.type = LightType.Point;
            l.color = new Color(1f, .8f, .45f);
            l.range = 6f;
            l.intensity = 1.6f;
        }

        public static void Build(Transform parent)
        {
            root = new GameObject("House").transform;
            root.SetParent(parent, false);
            var C = House.Center;

            // Surrounding garden — a floating pad with a few trees to give it shape
            var mud = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal,
                new Vector2(8, 8), new Color(0.95f, .9f, .82f), 0.3f, 1f);
            // The pad spans y -0.11 to -0.01, so its top meets the underside of the room floor,
            // which spans -0.01 to 0.03.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0f, -0.06f, 0f),
                new Vector3(60f, 0.1f, 50f), mud, false);
            // i % 5 - 2 gives x offsets of -18, -9, 0, 9 and 18, with the first five at z +15 and
            // the rest at -15. Even i is a palm and odd i a bush, turned i × 40 degrees; for
            // example i = 7 is a bush at (0, -15), turned 280 degrees.
            for (int i = 0; i < 10; i++)
                RealmArt.Prop(i % 2 == 0 ? "Palm" : "Bush", root,
                    C + new Vector3((i % 5 - 2) * 9f, 0, i < 5 ? 15f : -15f), i * 40f, 1f);

            // The exit door sends the player to CastleCenter + (18, 0, -17), close to the corner
            // built by BuildCastleCorner.
            DungeonDoor.Create(root, C + new Vector3(0f, 0f, -10.6f),
                "Leave the house  ·  back to the Castle", "Castle of KLD", "Back in the gate court",
                Regions.CastleCenter + new Vector3(18f, 0f, -17f), "castle");

            // The house ledger
            var desk = new GameObject("House Ledger").transform;
            desk.SetParent(root, false);
            desk.position = C + new Vector3(3.2f, 0, -8.8f);
            // The stand is 1 unit tall from the ground up, so the slab at 1.05, which is 0.06
            // thick, rests on its top.
            Mats.Prim(PrimitiveType.Cylinder, desk, new Vector3(0, .5f, 0), new Vector3(.5f, .5f, .5f),
                new Color(.35f, .24f, .15f), 0f, false);
            Mats.Prim(PrimitiveType.Cube, desk, new Vector3(0, 1.05f, 0), new Vector3(.8f, .06f, .55f),
                new Color(.95f, .9f, .78f), .2f, false);
            desk.gameObject.AddComponent<HouseLedger>();

            // The first Refresh builds the room; later calls rebuild it after House state changes.
            Refresh();
        }

        public static void Refresh()
        {
            if (root == null) return;
            // Unity's Object.Destroy waits until the end of the frame, so the old and new rooms
            // both exist for the rest of this frame.
            if (room != null) Object.Destroy(room.gameObject);
            room = new GameObject("Room").transform;
            room.SetParent(root, false);

            var C = House.Center;

            // Floor
            BuildFloor(C);
            // Walls
            BuildWalls(C);

            // Build spots
            foreach (var s in House.Spots)
            {
                // House.Local turns a spot's tile into an offset from the house centre.
                var pos = C + House.Local(s.tile);
                var spot = new GameObject("Spot " + s.id).transform;
                spot.SetParent(room, false);
                spot.position = pos;
                spot.gameObject.AddComponent<HouseSpot>().spot = s;

                // A spot with an entry in House.Built gets that item's furniture; a spot without
                // one gets a gold ring marking it as free.
                if (House.Built.TryGetValue(s.id, out int item))
                    Furniture.Build(s.id, item, spot);
                else
                {
                    // Empty marked spot — a gold ring on the floor
                    var ring = new GameObject("Outline");
                    ring.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(0.75f, 0.03f, 40, 6, 0.3f);
                    ring.AddComponent<MeshRenderer>().sharedMaterial = Mats.Solid(Gold, 1.6f);
                    ring.transform.SetParent(spot, false);
                    // 0.03 is the height of the floor's top face, so the ring lies on the floor
                    // surface.
                    ring.transform.localPosition = Vector3.up * 0.03f;
                }
            }

            var l = new GameObject("Room Light").AddComponent<Light>();
            l.transform.SetParent(room, false);
            // The single point light hangs 6 units above the centre and reaches 24 units across
            // the room.
            l.transform.position = C + Vector3.up * 6f;
            l.type = LightType.Point; l.range = 24; l.intensity = 1.1f;
            l.color = new Color(1f, .9f, .75f);
        }

        // ---------------------------------------------------------------

        static Material FloorMat(int i) => i switch
        {
            1 => Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(3, 3), new Color(1.2f, 1.08f, .92f), 0.35f),
            2 => Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(6, 6), new Color(0.75f, .6f, .5f), 0.5f),
            3 => Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(3, 3), Color.white, 0.25f),
            4 or 5 => Mats.Surface(ProcTex.MarbleAlbedo, ProcTex.MarbleNormal, new Vector2(2, 2), Color.white, .82f, 0.6f),
            _ => Mats.Surface(ProcTex.MudAlbedo, ProcTex.MudNormal, new Vector2(4, 4), new Color(1.5f, 1.25f, 1f), 0.08f),
        };

        static void BuildFloor(Vector3 C)
        {
            // FloorMat gives styles 1 to 5 their own materials, with 4 and 5 sharing marble; any
            // other value, 0 included, falls back to mud.
            Mats.Surface(PrimitiveType.Cube, room, C + new Vector3(0, .01f, 0), new Vector3(26f, .04f, 20f), FloorMat(House.Floor), false);
            // Only floor style 5 gets the gold grid, at y 0.032, just above the floor top at 0.03.
            if (House.Floor == 5)
            {  // gold inlay for the Grand
                // i runs from -2 to 2, giving five lengthwise strips at x = i × 5.2 (-10.4 up to
                // 10.4, inside the 13 half-width). The |i| ≤ 1 test adds three cross strips at z
                // -6, 0 and 6.
                for (int i = -2; i <= 2; i++)
                {
                    Mats.Prim(PrimitiveType.Cube, room, C + new Vector3(i * 5.2f, 0.032f, 0f), new Vector3(0.035f, 0.005f, 20f), Gold, .08f, false);
                    if (Mathf.Abs(i) <= 1) Mats.Prim(PrimitiveType.Cube, room, C + new Vector3(0f, 0.032f, i * 6f), new Vector3(26f, 0.005f, 0.035f), Gold, .08f, false);
                }
            }
        }

        static void BuildWalls(Vector3 C)
        {
            var style = House.Wall;
            // Wall styles 0 to 5 each pick a material; any other value reuses style 0's log look.
            var mat = style switch
            {
                0 => Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(8, .5f), new Color(.7f, .55f, .4f), 0.1f, 1f),
                1 => Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(4, 1), new Color(1.1f, 1f, .9f), 0.3f),
                2 => Mats.Surface(ProcTex.PavingAlbedo, ProcTex.PavingNormal, new Vector2(6, 1.5f), new Color(1.1f, .85f, .65f), 0.1f, 1.5f),
                3 => Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(5, 1.2f), Color.white, 0.2f, 1.2f),
                4 => Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(6, 1.5f), new Color(1.05f, .95f, .8f), 0.3f, 0.8f),
                5 => Mats.Solid(new Color(0.16f, 0.13f, 0.2f), 0f),
                _ => Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(8, .5f), new Color(.7f, .55f, .4f), 0.1f, 1f),
            };
            // Style 0 walls are 1.4 high and 0.15 thick; every other style gets 3.2 and 0.4.
            float H = style == 0 ? 1.4f : 3.2f;   // log barn has low walls
            float T = style == 0 ? 0.15f : 0.4f;

            float hw = House.HalfX, hd = House.HalfZ;
            float doorW = 1.6f;

            void Wall(Vector3 centre, Vector3 size) => Mats.Surface(PrimitiveType.Cube, room, centre, size, mat, true);

            // Back and side walls, and a front wall split around the doorway
            Wall(C + new Vector3(0, H / 2f, hd), new Vector3(hw * 2 + T, H, T));
            // The back wall is T wider than the room so it covers the corners where the side walls
            // meet it.
            Wall(C + new Vector3(-hw, H / 2f, 0), new Vector3(T, H, hd * 2));
            Wall(C + new Vector3(hw, H / 2f, 0), new Vector3(T, H, hd * 2));
            // Each front piece is hw - doorW wide and centred at ±(hw + doorW) / 2, so it runs
            // from doorW out to hw. With hw = 13, a piece centred at 7.3 and 11.4 wide spans 1.6
            // to 13, which leaves a 3.2-unit doorway, twice doorW.
            Wall(C + new Vector3(-(hw + doorW) / 2f, H / 2f, -hd), new Vector3(hw - doorW, H, T));
            Wall(C + new Vector3((hw + doorW) / 2f, H / 2f, -hd), new Vector3(hw - doorW, H, T));

            // Crown moulding on the higher styles
            if (style >= 4)
                foreach (float y in new[] { H + .06f, .12f })
                {
                    // For styles 4 and 5 there are two gold rows, one resting on the wall tops at
                    // H + 0.06 and one at 0.12 along the foot. Each is pulled in by T/2 + 0.02 to
                    // sit on the inner face of the back and side walls only; the front wall gets
                    // none.
                    Mats.Prim(PrimitiveType.Cube, room, C + new Vector3(0f, y, hd - T / 2 - .02f), new Vector3(hw * 2, .12f, .06f), Gold, style == 5 ? .8f : .3f, false);
                    Mats.Prim(PrimitiveType.Cube, room, C + new Vector3(-hw + T / 2 + .02f, y, 0), new Vector3(.06f, .12f, hd * 2), Gold, style == 5 ? .8f : .3f, false);
                    Mats.Prim(PrimitiveType.Cube, room, C + new Vector3(hw - T / 2 - .02f, y, 0), new Vector3(.06f, .12f, hd * 2), Gold, style == 5 ? .8f : .3f, false);
                }
        }
    }
}
