/*
 * Tracks the one world boss. Summon spawns it and records it in Current. The kill handler pays the
 * current hero and clears Current. TeleportTo sends a hero next to the boss while it is alive.
 */
using UnityEngine;

namespace Realm
{
    // The world boss: Al-Ghoul of the Dunes. Summoning, the reward for the kill, and the teleport to it.
    public static class WorldBoss
    {
        public static Enemy Current { get; private set; }
        public static bool Active => Current != null && !Current.Health.Dead;

        public static void Summon()
        {
            if (Active) { RealmGame.Toast("Al-Ghoul of the Dunes is already abroad."); return; }
            // a spot 60-150 units out, clear of the quarry and the pit
            Vector3 at = Vector3.zero;
            // Tries up to 30 random points in a ring 60 to 150 units around the origin. The first
            // point more than 35 units from both the quarry and the pit is kept; if none
            // qualifies, the last point tried is used.
            for (int i = 0; i < 30; i++)
            {
                float a = Random.Range(0f, Mathf.PI * 2f);
                float d = Random.Range(60f, 150f);
                at = new Vector3(Mathf.Cos(a) * d, 0, Mathf.Sin(a) * d);
                if ((at - RealmGame.QuarryCenter).magnitude > 35f && (at - RealmGame.PitCenter).magnitude > 35f) break;
            }
            Current = Enemy.Spawn(EnemyType.AlGhoul, at, 14, false);
            RealmHUD.Banner("WORLD BOSS", "Al-Ghoul of the Dunes has risen. Everyone nearby when it falls shares the reward.", new Color(1f, 0.25f, 0.3f));
            RealmGame.Toast("World boss: Al-Ghoul of the Dunes. Teleport from the tracker on the right.", new Color(1f, 0.45f, 0.45f));
            RealmAudio.Play(Sfx.RexRoar, 1f, 0.05f);
        }

        public static void OnKilled(Enemy e)
        {
            Hero h = Hero.Instance; if (h == null) return;
            h.gold += 200000;
            Skills.Add("cobalt", 10);
            Skills.Add("danapearl", 3);
            Item drop = null;
            // Rerolls up to 60 times until the item is Legendary and bound to the hero's class. If
            // no roll qualifies, the last roll is kept.
            for (int i = 0; i < 60 && (drop == null || drop.rarity != Rarity.Legendary || drop.bindClass != h.def.id); i++)
                drop = ItemGen.Roll(14, 9f, h.def.id);
            if (h.bag.Count < Hero.BagSize) h.bag.Add(drop);
            else LootDrop.SpawnItem(e.transform.position, drop);
            RealmHUD.Banner("Al-Ghoul is slain", "+200,000 gold  ·  10 cobalt ore  ·  3 Dana pearls  ·  " + drop.name, new Color(1f, 0.55f, 0.4f));
            // Clearing Current lets Summon run again.
            Current = null;
            RealmGame.SaveSoon();
        }

        public static void TeleportTo(Hero hero)
        {
            if (!Active || hero == null || RealmGame.Instance == null) return;
            // The hero lands 22 units short of the boss, on the side facing the origin. A boss at
            // (100,0,0) gives (78,0,0).
            Vector3 at = Current.transform.position + (Vector3.zero - Current.transform.position).normalized * 22f;
            RealmGame.Instance.StartCoroutine(Waystone.TravelTo(hero, at, "Al-Ghoul of the Dunes", "World boss", ""));
        }
    }
}
