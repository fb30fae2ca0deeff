/*
 * Gives bosses their arrival banner and their kill rewards. Handles accepts the three named bosses
 * and any type that ClassDungeons.Of maps to a class dungeon. Intro and OnKilled branch on those
 * same three types and pass every other type to the class-dungeon catalogue. The Al-Ghoul kill
 * goes to WorldBoss.
 */
using UnityEngine;

namespace Realm
{
    // One catalogue for bosses: the intro banner and the boss-specific loot.
    public static class Bosses
    {
        public static bool Handles(EnemyType t) => t == EnemyType.HollowKing || t == EnemyType.AlGhoul || t == EnemyType.LastDancer || ClassDungeons.Of(t) != null;

        public static void Intro(Enemy e)
        {
            // The subtitle choice only reads this value in its last branch, which covers every
            // type except the three named bosses.
            var cd = ClassDungeons.Of(e.type);
            string sub = e.type == EnemyType.LastDancer ? "The Tourist Club, 1979  ·  the band still plays for her"
                       : e.type == EnemyType.HollowKing ? "He woke under the mountains north of the dunes  ·  watch where you stand"
                       : e.type == EnemyType.AlGhoul ? "World boss  ·  breath, wind and fire from the sky"
                       : cd.name + "  ·  built for the " + ClassDungeons.LineName(cd.focus);
            RealmHUD.Banner(e.displayName.ToUpperInvariant(), sub,
                e.type == EnemyType.AlGhoul ? new Color(1f, 0.3f, 0.3f) : new Color(1f, 0.8f, 0.45f));
            RealmAudio.Play(Sfx.RexRoar, 1f, 0.05f);
        }

        public static void OnKilled(Enemy e)
        {
            if (e.type == EnemyType.HollowKing)
            {
                LootDrop.SpawnItem(e.transform.position + Vector3.right, HollowCrown());
                RealmGame.Toast("The Hollow King crumbles. His crown rolls across the throne room floor.", new Color(1f, 0.8f, 0.4f));
            }
            else if (e.type == EnemyType.AlGhoul) WorldBoss.OnKilled(e);
            else if (e.type == EnemyType.LastDancer)
            {
                // Random.Range with integers excludes the upper bound, so the gold is 15000 to
                // 25000 inclusive.
                LootDrop.SpawnGold(e.transform.position + Vector3.right, Random.Range(15000, 25001));
                // If no hero exists, the class falls back to enum value 0, so the gear roll still
                // gets a class.
                var c = (HeroClass)(Hero.Instance != null ? (int)Hero.Instance.def.id : 0);
                // The gear is Rare, or Epic when Random.value is below 0.15, which is roughly one
                // kill in seven.
                LootDrop.SpawnItem(e.transform.position + Vector3.left, Combat.Create(6, Combat.RandomSlot(c), Random.value < 0.15f ? Rarity.Epic : Rarity.Rare, c));
                RealmGame.Toast("The music stops. The Last Dancer bows, and is gone.", new Color(0.6f, 0.95f, 1f));
            }
            else ClassDungeons.OnBossKilled(e);
        }

        public static Item HollowCrown() => new Item
        {
            name = "Crown of the Hollow King", rarity = Rarity.Legendary, slot = GearSlot.Head,
            isWeapon = false, bound = false, tier = -1, itemLevel = 32,
            armor = 12, accuracy = 6, bonusHp = 40, damage = 3, type = ItemType.Plate
        };
    }
}
