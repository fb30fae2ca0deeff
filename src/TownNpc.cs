/*
 * Builds interactable townspeople and a quest board in the scene. Spawn and Board each create a
 * GameObject under a parent, give it art and a collider, then attach a TownNpc that holds its
 * name, title, role and optional shop or quest id. An enabled TownNpc sits in Interactables.All
 * and leaves that list when disabled. Interacting passes the instance to RealmHUD.OpenNpc, and the
 * prompt text depends on the role.
 */
using UnityEngine;

namespace Realm
{
    // A named townsperson: sculpted art + interaction that opens its panel.
    public class TownNpc : MonoBehaviour, IInteractable
    {
        public string displayName;
        public string title;
        public NpcRole role;
        public string shopId;
        public string giverId;

        /// <summary>
        /// Quest boards show a fixed prompt, and every other role builds it from displayName, e.g.
        /// "Talk to Latifa".
        /// </summary>
        public string Prompt => role == NpcRole.QuestBoard
            ? "Read the quest board"
            : "Talk to " + displayName;
        public Vector3 Position => transform.position;
        public void Interact() { RealmHUD.OpenNpc(this); }
        /// <summary>
        /// Membership in Interactables.All follows the enable state, so a disabled NPC cannot be
        /// picked until it is re-enabled.
        /// </summary>
        void OnEnable() { Interactables.All.Add(this); }
        void OnDisable() { Interactables.All.Remove(this); }

        // Named townsfolk with a rig ship as bone-skinned models. Anyone
        // without a rig falls back to the painted character, then to a
        // primitive.
        static string SculptFor(string name)
        {
            // Matching is exact and case-sensitive. Several names share a key (the warden and both
            // captains get "TNpcGuard"), and any other name gives null, which Spawn treats as
            // having no sculpt.
            switch (name)
            {
                case "Salem": case "Salim": return "TNpcMerchant";
                case "Elder Rashida":       return "TNpcElder";
                case "Master Smith Juma":   return "TNpcSmith";
                case "Warden Nasser": case "Captain Sultan":
                case "Captain Rashid":      return "TNpcGuard";
                case "Latifa":              return "TNpcDiver";
                case "Master Jaber":        return "TNpcFalconer";
                default: return null;
            }
        }

        public static TownNpc Spawn(Transform parent, string artKey, Vector3 pos,
            float yaw, string name, string title, NpcRole role,
            string shop = null, string questId = null)
        {
            var go = new GameObject("NPC " + name).transform;
            go.SetParent(parent, false);
            go.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0));
            string sculpt = SculptFor(name);
            // The rig key swaps the "TNpc" prefix for "RigNpc", so "TNpcSmith" becomes
            // "RigNpcSmith". No rig is tried when there is no sculpt.
            var ma = sculpt != null
                ? RealmArt.Build("RigNpc" + sculpt.Substring("TNpc".Length), go)
                : null;
            // If no rig model was built, try the sculpt model, then the artKey model at scale 1;
            // ?? moves on only when a build returns null.
            if (ma == null)
            {
                ma = RealmArt.BuildSculpt(sculpt, go)
                    ?? RealmArt.Build(artKey, go, 1.0f);
            }
            // When every art build returned null, a capsule body and sphere head are drawn from
            // primitives, and ma stays null when it is passed to Npc.Init.
            if (ma == null)
            {
                Mats.Prim(PrimitiveType.Capsule, go, Vector3.up,
                    new Vector3(0.8f, 1f, 0.8f), new Color(0.3f, 0.4f, 0.45f));
                Mats.Prim(PrimitiveType.Sphere, go, new Vector3(0, 2.15f, 0),
                    Vector3.one * 0.45f, new Color(0.7f, 0.55f, 0.42f));
            }
            // Centre 1 with height 2 makes the capsule run from the feet to 2 units up, roughly
            // matching the primitive body and head.
            var cap = go.gameObject.AddComponent<CapsuleCollider>();
            cap.center = new Vector3(0, 1f, 0);
            cap.height = 2f; cap.radius = 0.45f;
            go.gameObject.AddComponent<Npc>().Init(ma);

            // If the new object is active, OnEnable has already registered it before these fields
            // are filled in below.
            var n = go.gameObject.AddComponent<TownNpc>();
            n.displayName = name; n.title = title; n.role = role;
            n.shopId = shop; n.giverId = questId;
            return n;
        }

        /// <summary>
        /// The board is built only from primitives and gets no Npc component. Its shopId and
        /// giverId stay null, and its role selects the fixed prompt.
        /// </summary>
        public static TownNpc Board(Transform parent, Vector3 pos, float yaw)
        {
            var go = new GameObject("Quest Board").transform;
            go.SetParent(parent, false);
            go.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0));
            var boardWood = new Color(0.35f, 0.23f, 0.13f);
            Mats.Prim(PrimitiveType.Cube, go, new Vector3(-1.1f, 1.2f, 0), new Vector3(0.18f, 2.4f, 0.18f), boardWood);
            Mats.Prim(PrimitiveType.Cube, go, new Vector3(1.1f, 1.2f, 0),  new Vector3(0.18f, 2.4f, 0.18f), boardWood);
            Mats.Prim(PrimitiveType.Cube, go, new Vector3(0, 1.6f, 0),     new Vector3(2.4f, 1.4f, 0.1f), boardWood * 1.2f);
            Mats.Prim(PrimitiveType.Cube, go, new Vector3(0, 2.45f, 0),    new Vector3(2.7f, 0.18f, 0.3f), new Color(0.83f, 0.65f, 0.29f), 0.6f);
            var sheet = new Color(0.93f, 0.86f, 0.68f);
            // Five sheets step along x from -0.8 to 0.8 in 0.4 steps. Even ones sit at y 1.5 and
            // odd ones at 1.7, and each tilts (i-2)*4 degrees, so i=0 leans -8 degrees, i=2 is
            // straight and i=4 leans +8.
            for (int i = 0; i < 5; i++)
            {
                var s = Mats.Prim(PrimitiveType.Cube, go,
                    new Vector3(-0.8f + i * 0.4f, 1.6f + (i % 2) * 0.2f - 0.1f, -0.07f),
                    new Vector3(0.32f, 0.42f, 0.02f), sheet);
                s.transform.localRotation = Quaternion.Euler(0, 0, (i - 2) * 4f);
            }
            // The box covers the posts and panel so the board can be reached for interaction.
            var col = go.gameObject.AddComponent<BoxCollider>();
            col.center = new Vector3(0, 1.3f, 0); col.size = new Vector3(2.6f, 2.6f, 0.5f);
            var t = go.gameObject.AddComponent<TownNpc>();
            t.displayName = "Quest Board"; t.title = "Notices of the Watch";
            t.role = NpcRole.QuestBoard;
            return t;
        }
    }
}
