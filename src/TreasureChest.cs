/*
 * Treasure chest that pays out gold, a potion and a rolled item when a hero opens it while it is
 * ready, then stays empty for Refill seconds. It is listed in Interactables.All only while
 * enabled. Prompt, Interact and Update all compare Time.time against the single timestamp readyAt.
 * Create builds the chest either from the "TChest" art prop or from primitive cubes with a hinged
 * lid. Update then eases the glow and, if a lid exists, the lid toward the open or closed pose.
 */
using UnityEngine;

namespace Realm
{
    // A sunken chest — walked up to and opened. It yields gold, a potion and an item, then
    // refills after a while.
    public class TreasureChest : MonoBehaviour, IInteractable
    {
        // ~5 minutes: long enough that a second visit is a discovery, short enough that a
        // player hunting the whole castle sees the chest again.
        public const float Refill = 300f;
        /// <summary>
        /// Game time at which the chest can be opened again; the default of zero makes a new chest
        /// ready at once.
        /// </summary>
        float readyAt;
        Transform lid;
        Light glow;

        /// <summary>
        /// Rounds the wait up to whole seconds, e.g. 12.3 s left shows "refills in 13s".
        /// </summary>
        public string Prompt => Time.time >= readyAt
            ? "Open the sunken chest"
            : $"The chest is empty  ·  refills in {Mathf.CeilToInt(readyAt - Time.time)}s";

        public Vector3 Position => transform.position;

        void OnEnable() => Interactables.All.Add(this);

        void OnDisable() => Interactables.All.Remove(this);

        public void Interact()
        {
            var hero = Hero.Instance;
            // A missing hero and an unrefilled chest both get the same empty-chest message, and
            // neither touches the timer.
            if (hero == null || Time.time < readyAt)
            {
                RealmGame.Toast("The chest is empty. The tide will bring more.");
                return;
            }
            readyAt = Time.time + Refill;

            // Loot lands 1.4 units in front of the chest, with gold and potion 0.8 either way
            // along world X and the item between them; the int Random.Range excludes its top, so
            // gold is 150 to 319.
            var at = transform.position + transform.forward * 1.4f;
            LootDrop.SpawnGold(at + Vector3.right * 0.8f, Random.Range(150, 320));
            LootDrop.SpawnPotion(at - Vector3.right * 0.8f);
            LootDrop.SpawnItem(at, ItemGen.Roll(hero.level + 1, 2.5f, hero.def.id), false);
            RealmAudio.Play(Sfx.RareDrop, 1f, 0.05f);
            FxParticles.Sparkle(transform.position + Vector3.up, new Color(1f, 0.85f, 0.4f), 24);
        }

        public static float ChestYaw; // +this on every chest from Create (rotated TChest asset)

        public static TreasureChest Create(Transform parent, Vector3 pos, float yaw)
        {
            var go = new GameObject("Sunken Chest");
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0));
            var wood = new Color(0.35f, 0.22f, 0.12f);
            var gold = new Color(0.83f, 0.65f, 0.29f);

            // This branch never sets lid, so Update only animates the glow on model chests.
            if (RealmArt.HasProp("TChest"))
            {
                // Chest model plus a glow; the glow is the gameplay cue, so it stays regardless
                // of model.
                RealmArt.Prop("TChest", go.transform, go.transform.position, yaw + ChestYaw, 1f, 0);
                var c = go.AddComponent<TreasureChest>();
                var g = new GameObject("Chest Glow").AddComponent<Light>();
                g.transform.SetParent(go.transform, false);
                g.transform.localPosition = new Vector3(0, 1.2f, 0.6f);
                g.color = new Color(1f, 0.8f, 0.4f);
                g.range = 5;
                g.intensity = 1.5f;
                c.glow = g;
                return c;
            }

            Mats.Prim(PrimitiveType.Cube, go.transform, new Vector3(0, 0.4f, 0), new Vector3(1.6f, 0.8f, 1f), wood, 0f, true);
            Mats.Prim(PrimitiveType.Cube, go.transform, new Vector3(0, 0.4f, 0), new Vector3(1.66f, 0.12f, 1.06f), gold, 0.3f, false);
            var chest = go.AddComponent<TreasureChest>();
            // The lid's pivot sits on the back top edge (y 0.8, z -0.5) and its boxes are shifted
            // 0.5 forward, so rotating the pivot about X swings the lid like a hinge.
            chest.lid = new GameObject("Lid").transform;
            chest.lid.SetParent(go.transform, false);
            chest.lid.localPosition = new Vector3(0, 0.8f, -0.5f);
            Mats.Prim(PrimitiveType.Cube, chest.lid, new Vector3(0, 0.15f, 0.5f), new Vector3(1.6f, 0.3f, 1f), wood * 1.2f, 0f, false);
            Mats.Prim(PrimitiveType.Cube, chest.lid, new Vector3(0, 0.15f, 1.02f), new Vector3(0.3f, 0.3f, 0.06f), gold, 0.5f, false);
            var glow = new GameObject("Chest Glow").AddComponent<Light>();
            glow.transform.SetParent(go.transform, false);
            glow.transform.localPosition = new Vector3(0, 1.2f, 0.6f);
            glow.color = new Color(1f, 0.8f, 0.4f);
            glow.range = 5;
            glow.intensity = 1.5f;
            chest.glow = glow;
            return chest;
        }

        void Update()
        {
            // While empty, the glow dims toward 0.2, and it returns to 1.5 when ready, closing
            // 3·deltaTime of the gap each frame.
            if (glow != null) glow.intensity = Mathf.Lerp(glow.intensity, Time.time < readyAt ? 0.2f : 1.5f, Time.deltaTime * 3);
            if (lid == null) return;
            // While empty, the lid heads to -70 degrees about X, tilting it up and back; 0 closes
            // it.
            float target = Time.time < readyAt ? -70f : 0f;
            lid.localRotation = Quaternion.Slerp(lid.localRotation, Quaternion.Euler(target, 0, 0), Time.deltaTime * 4);
        }
    }
}
